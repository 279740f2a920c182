/*
 * Plain record for one owned card: object ID, card ID, grade, level, energy, score and equip flag.
 */
namespace com.quaretra.project.client.model.account {
    public class Card {
        public long objectID;

        public short energy;

        public short score;

        public short level;

        public short cardID;

        public com.quaretra.project.client.model.type.CardGrade grade;

        public bool isEquip;
    }
}
