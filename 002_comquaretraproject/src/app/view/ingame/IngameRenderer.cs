using UnityEngine;
using com.quaretra.project.app.view.scene;

namespace com.quaretra.project.app.view.ingame
{
	/// <summary>
	/// Draws the play on the NGUI layer: the notes on their lanes, the judgements and effects, the
	/// top view (score, rave bonus, mission), the gauges and the cards. It also computes where each
	/// note is, which IngameView reads back for judging and auto aim.
	/// </summary>
	public class IngameRenderer : MonoBehaviour
	{
		public enum GEM_EFFECT_TYPE
		{
			NONE = 0,
		}

		public UITexture BG;

		/// <summary>
		/// The lanes fan out from Center: a note comes from Center and reaches the judgement arc
		/// (Radius) on its lane's angle. The first entry of Degrees is the whole arc, shared by the
		/// 13 channels.
		/// </summary>
		public Perspective2dSphereSettings NoteSphere;
		public Vector2 NoteSize;
		public Vector2 NoteTouchSize;

		public TextMesh TopScore;
		public TextMesh TopRaveBonus;
		public TextMesh TopMission;
		public TextMesh Judgement;
		public TextMesh Combo;
		public TextMesh CardBonus;
		public TextMesh RaveComplete;
		public TextMesh GemCount;
		public Animation MissShake;
		public Animation Coolbomb;
		public GameObject LongCoolbombL;
		public GameObject LongCoolbombR;

		/// <summary>
		/// The gauge bar is scaled along x by the gauge: life until it is full, then the fever
		/// gauge of the fever level shown in FeverLevel.
		/// </summary>
		public Transform GaugeBar;
		public TextMesh FeverLevel;

		public UITexture CardFront;
		public UITexture CardRear;
		public UITexture CardTemp;
		public UITexture CardFrontTier;
		public UITexture CardRearTier;
		public UITexture CardTempTier;
		public TextMesh CardFrontLevel;
		public TextMesh CardRearLevel;
		public TextMesh CardTempLevel;
		public UIWidget CardTierFrame;
		public Color[] TierColors;
		public Animation CardChange;

		private Texture[] CardTextures = new Texture[0];
		private Texture[] TierTextures = new Texture[0];

		#region [Cards]

		public void LoadCardSprites_FromLoadedData(Texture[] sprites)
		{
			CardTextures = sprites;
		}

		public void LoadTierSprites_FromLoadedData(Texture[] sprites)
		{
			TierTextures = sprites;
		}

		/// <summary>
		/// Cards without loaded images: count cards, each shown blank.
		/// </summary>
		public void LoadCardSprites(int count)
		{
			CardTextures = new Texture[count];
		}

		public void LoadTierSprites(int count)
		{
			TierTextures = new Texture[count];
		}

		/// <summary>
		/// Shows the front, rear and next card of the list: each card index with its grade and
		/// level. A grade of -1 is a slot without a card: its tier is hidden and its level blank.
		/// </summary>
		public void ResetCardImage(int front, int frontGrade, int frontLevel, int rear, int rearGrade, int rearLevel, int temp, int tempGrade, int tempLevel)
		{
			SetCard(CardFront, CardFrontTier, CardFrontLevel, front, frontGrade, frontLevel);
			SetCard(CardRear, CardRearTier, CardRearLevel, rear, rearGrade, rearLevel);
			SetCard(CardTemp, CardTempTier, CardTempLevel, temp, tempGrade, tempLevel);
		}

		private void SetCard(UITexture image, UITexture tier, TextMesh level, int index, int grade, int lv)
		{
			image.mainTexture = CardTextures[index];
			image.isChanged = true;
			tier.mainTexture = TierTextures[index];
			tier.isChanged = true;
			tier.gameObject.SetActive(grade != -1);
			level.text = grade != -1 ? lv.ToString() : "";
		}

		/// <summary>
		/// Colours the card frame by the front card's tier (grade); white without a card or a
		/// colour for the tier.
		/// </summary>
		public void SetCardTierColor(int tier)
		{
			CardTierFrame.color = TierColors != null && 0 <= tier && tier < TierColors.Length ? TierColors[tier] : Color.white;
		}

		/// <summary>
		/// Starts the card change; IsPlayCardChangeEnd is true once its animation has ended (at
		/// once without one).
		/// </summary>
		public void PlayCardChange()
		{
			CardChange.Play();
		}

		public bool IsPlayCardChangeEnd()
		{
			return !CardChange.isPlaying;
		}

		#endregion
		#region [Special notes]

		/// <summary>
		/// The twelve note animations of a gem slot; no note is drawn, so none is kept.
		/// </summary>
		public void SetupSpecialNoteAnimations(int slot, string anim0, string anim1, string anim2, string anim3, string anim4, string anim5,
			string anim6, string anim7, string anim8, string anim9, string anim10, string anim11)
		{
		}

		public void ApplySpecialNoteAnimations()
		{
		}

		/// <summary>
		/// The gems obtained so far: index is the gem's place in the list (from 0).
		/// </summary>
		public void ShowGemUI(int type, int index, GEM_EFFECT_TYPE effect)
		{
			GemCount.text = (index + 1).ToString();
			GemCount.gameObject.SetActive(true);
		}

		#endregion
		#region [Frame]

		/// <summary>
		/// Back to the start of a play: no judgement, combo, bonus or gems shown, the lanes laid
		/// out again from NoteSphere's centre and radius.
		/// </summary>
		public void Clear()
		{
			NoteSphere.Reset();
			Judgement.gameObject.SetActive(false);
			Combo.gameObject.SetActive(false);
			CardBonus.gameObject.SetActive(false);
			RaveComplete.gameObject.SetActive(false);
			TopRaveBonus.gameObject.SetActive(false);
			GemCount.gameObject.SetActive(false);
			LongCoolbombL.SetActive(false);
			LongCoolbombR.SetActive(false);
		}

		public void BeginRender()
		{
		}

		/// <summary>
		/// Ends the frame; nothing is drawn here.
		/// </summary>
		public void EndRender(IngameView.TrackInfo[] tracks)
		{
		}

		/// <summary>
		/// The side lights pulse with the beat; nothing is drawn here.
		/// </summary>
		public void RenderSide(float beat01)
		{
		}

		#endregion
		#region [Notes]

		/// <summary>
		/// Where a note is, with the view window ending at tickRealEnd and viewDur ticks long: 0
		/// where it appears, 1 on the judgement line, past 1 below it. Pos01 uses the note's
		/// shown tick, PosCali01 its judged tick, PosOrigin01 its tick in the chart. The accel
		/// positions square it, as notes far off move slowly and speed up near the line; the 2d
		/// position, size and touch area follow the accel position on the note's lane.
		/// </summary>
		public void UpdateNotePosition(IngameView.Note note, float tickRealEnd, int viewDur)
		{
			float tickReal = tickRealEnd - viewDur;
			note.PosOrigin01 = 1f - (note.TickOrigin - tickReal) / viewDur;
			note.Pos01 = 1f - (note.Tick - tickReal) / viewDur;
			note.PosCali01 = 1f - (note.TickCali - tickReal) / viewDur;
			note.PosAccel01 = Accel(note.Pos01);
			note.PosCaliAccel01 = Accel(note.PosCali01);

			note.Pos2d = LanePosition(note.ChannelId, note.PosAccel01);
			note.PosCali2d = LanePosition(note.ChannelId, note.PosCaliAccel01);
			note.Size2d = NoteSize * note.PosAccel01;
			note.RenderSize2d = note.Size2d;
			note.Rect2d = RectAt(note.Pos2d, note.Size2d);
			note.TouchSize2d = NoteTouchSize * note.PosAccel01;
			note.TouchRect2d = RectAt(note.Pos2d, note.TouchSize2d);
		}

		private static float Accel(float pos01)
		{
			return 0f < pos01 ? pos01 * pos01 : 0f;
		}

		/// <summary>
		/// A point of a channel's lane: radius01 0 is the centre, 1 the judgement arc.
		/// </summary>
		private Vector2 LanePosition(int channelId, float radius01)
		{
			var arc = NoteSphere.Degrees[0];
			float t = (channelId + 0.5f) / IngameView.TRACK_MAX_NUM;
			Vector2 onArc = NoteSphere.LerpDegreePos(arc.DegreeStart, arc.DegreeEnd, t);
			return NoteSphere.Center + (onArc - NoteSphere.Center) * radius01;
		}

		private static Rect RectAt(Vector2 center, Vector2 size)
		{
			return new Rect(center.x - size.x * 0.5f, center.y - size.y * 0.5f, size.x, size.y);
		}

		/// <summary>
		/// Notes, long lines and guides are drawn at the positions UpdateNotePosition gave;
		/// nothing is drawn here.
		/// </summary>
		public void RenderNote(IngameView.Note note, float beat01)
		{
		}

		public void RenderLongLine(IngameView.Note from, IngameView.Note to, float beat01, bool isMiss)
		{
		}

		public void RenderNoteGuide(IngameView.Note note)
		{
		}

		public void HideNoteGuide(IngameView.Note note)
		{
		}

		#endregion
		#region [Effects]

		/// <summary>
		/// Shows the note's judgement and the combo; a miss (combo 0) hides the combo.
		/// </summary>
		public void RenderJudgement(IngameView.Note note, uint combo, bool isFirst)
		{
			Judgement.text = note.Judge.ToString();
			Judgement.gameObject.SetActive(true);
			Combo.text = combo.ToString();
			Combo.gameObject.SetActive(0 < combo);
		}

		public void RenderCardBonus(IngameView.Note note, uint bonus)
		{
			CardBonus.text = "+" + bonus;
			CardBonus.gameObject.SetActive(0 < bonus);
		}

		/// <summary>
		/// The hit effect on the note's place.
		/// </summary>
		public void RenderCoolbomb(IngameView.Note note, bool isFirst)
		{
			Coolbomb.transform.localPosition = note.Pos2d;
			Coolbomb.Play();
		}

		/// <summary>
		/// The hold effects stay on the channels of the two long notes held (-1 none) while a long
		/// note was held this frame.
		/// </summary>
		public void RenderLongCoolbomb(bool isLongUpdated, int channelL, int channelR)
		{
			LongCoolbombL.SetActive(isLongUpdated && channelL != -1);
			LongCoolbombR.SetActive(isLongUpdated && channelR != -1);
			if (LongCoolbombL.activeSelf)
			{
				LongCoolbombL.transform.localPosition = LanePosition(channelL, 1f);
			}
			if (LongCoolbombR.activeSelf)
			{
				LongCoolbombR.transform.localPosition = LanePosition(channelR, 1f);
			}
		}

		public void PlayMissShake()
		{
			MissShake.Play();
		}

		/// <summary>
		/// Life gauge and fever: fever index 0 is the life gauge, 1 and up the fever levels.
		/// </summary>
		public void RenderFeverAndLifeGauge(int feverIndex, float gauge01, bool isForce)
		{
			Vector3 scale = GaugeBar.localScale;
			scale.x = gauge01;
			GaugeBar.localScale = scale;
			FeverLevel.text = feverIndex.ToString();
			FeverLevel.gameObject.SetActive(0 < feverIndex);
		}

		public void PlayRaveComplete(int bonus)
		{
			RaveComplete.text = "+" + bonus;
			RaveComplete.gameObject.SetActive(true);
		}

		#endregion
		#region [Top view]

		public void RenderTopView(int score)
		{
			TopScore.text = score.ToString();
		}

		public void SetTopRaveBonus(uint bonus)
		{
			TopRaveBonus.text = "+" + bonus;
			TopRaveBonus.gameObject.SetActive(true);
		}

		public void HideTopRaveBonus(bool isImmediate)
		{
			TopRaveBonus.gameObject.SetActive(false);
		}

		/// <summary>
		/// The mission's score; 0 hides it.
		/// </summary>
		public void SetTopMission(uint value)
		{
			TopMission.text = value.ToString();
			TopMission.gameObject.SetActive(0 < value);
		}

		#endregion
	}
}
