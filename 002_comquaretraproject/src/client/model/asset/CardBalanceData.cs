namespace com.quaretra.project.client.model.asset {
    /// <summary>
    /// Min and max bounds per card entry, kept as shorts.
    /// </summary>
    public class CardBalanceData : IAsset {
        public short minEnergy;

        public short maxEnergy;

        public short minScore;

        public short maxScore;

        public short point;
    }
}
