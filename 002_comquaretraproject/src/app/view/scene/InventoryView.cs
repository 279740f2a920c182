/*
 * Drives the inventory scene's screen by switching which of its eight card sub-panels and two
 * header buttons are on. Show and Hide swing the whole scene, including the bottom bar, through
 * each sub-view's own Show or Hide. The four Show...Layout methods pick a mode instead: they first
 * call Inactive on every sub-view through HideAll, then call Active on the subset that mode needs.
 * Button presses leave the view only as events: the store button raises this view's EVENT.Store,
 * while back raises the shared SYSTEM_EVENT.Back.
 */
using UnityEngine;

using Ext.Unity3D;
using Ext.Unity3D.UI;

using com.quaretra.project.app.control.based;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.scene
{
    public class InventoryView : SceneView
    {
        /// <summary>
        /// Bottom bar container; only Show and Hide toggle it, and the layout methods leave it as
        /// it is.
        /// </summary>
        [SerializeField]
        private UICache  bottom      =  null;

        [SerializeField]
        private InvenCardSelectView  selectView  =  null;
        [SerializeField]
        private InvenCardNoneView    noneView    =  null;
        [SerializeField]
        private InvenCardMainView    mainView    =  null;
        [SerializeField]
        private InvenCardEquipView   equipView   =  null;
        [SerializeField]
        private InvenCardIntensifyView  intensifyView  =  null;
        [SerializeField]
        private InvenGroupView       groupView   =  null;
        [SerializeField]
        private InvenCardView        cardView    =  null;
        [SerializeField]
        private InvenSortView       sortView    =  null;

        [SerializeField]
        private ButtonCache      btnBack     =  null;
        [SerializeField]
        private ButtonCache     btnStore    =   null;

        /// <summary>
        /// Read-only access to the serialized sub-views; which of them is active is still decided
        /// by the methods below.
        /// </summary>
        public InvenCardSelectView SelectView  { get { return selectView;  } }
        public InvenCardNoneView NoneView { get { return noneView; } }
        public InvenCardMainView MainView { get{ return mainView; } }
        public InvenCardEquipView  EquipView { get { return equipView; } }
        public InvenCardIntensifyView IntensifyView { get { return intensifyView; } }
        public InvenGroupView  GroupView  { get { return groupView;  } }
        public InvenCardView  CardView  { get { return cardView;  } }
        public InvenSortView   SortView  { get { return sortView;  } }

        public ButtonCache BtnStore { get { return btnStore; } }

        /// <summary>
        /// Scene-specific events passed to DoEvent; back is not listed because OnBack sends
        /// SYSTEM_EVENT.Back instead.
        /// </summary>
        public enum EVENT
        {
            Store,
        }

        public override void Hide()
        {
            base.Hide();

            bottom.gameObject.SetActive( false);

            selectView.Hide();
            noneView.Hide();
            mainView.Hide();
            equipView.Hide();
            intensifyView.Hide();
            groupView.Hide();
            cardView.Hide();
            sortView.Hide();

            btnBack.gameObject.SetActive( false);
            btnStore.gameObject.SetActive( false);
        }

        public override void Show()
        {
            base.Show();

            bottom.gameObject.SetActive( true);

            selectView.Show();
            noneView.Show();
            mainView.Show();
            equipView.Show();
            intensifyView.Show();
            groupView.Show();
            cardView.Show();
            sortView.Show();

            btnBack.gameObject.SetActive( true);
            btnStore.gameObject.SetActive( true);
        }

        /// <summary>
        /// Calls Inactive on all eight sub-views but touches neither the bottom bar nor the
        /// buttons; each layout method starts with it so no panel from the previous mode stays
        /// active.
        /// </summary>
        private void HideAll()
        {
            selectView.Inactive();
            noneView.Inactive();
            mainView.Inactive();
            equipView.Inactive();
            intensifyView.Inactive();
            groupView.Inactive();
            cardView.Inactive();
            sortView.Inactive();
        }

        public void ShowDefaultLayout()
        {
            HideAll();

            groupView.Active();
            cardView.Active();
            sortView.Active();

            // The buttons are set again in every layout because HideAll leaves them alone and
            // ShowEquipLayout turns them off.
            btnBack.gameObject.SetActive( true);
            btnStore.gameObject.SetActive( true);
        }

        public void ShowMainLayout()
        {
            HideAll();

            selectView.Active();
            cardView.Active();
            sortView.Active();

            btnBack.gameObject.SetActive( true);
            btnStore.gameObject.SetActive( true);
        }

        /// <summary>
        /// Only the select and equip panels are active, and unlike the other layouts it hides back
        /// and store, so their buttons can't be pressed in this mode.
        /// </summary>
        public void ShowEquipLayout()
        {
            HideAll();

            selectView.Active();
            equipView.Active();

            btnBack.gameObject.SetActive( false);
            btnStore.gameObject.SetActive( false);
        }

        /// <summary>
        /// Same panels as ShowMainLayout plus the intensify panel.
        /// </summary>
        public void ShowIntensifyLayout()
        {
            HideAll();

            selectView.Active();
            intensifyView.Active();
            cardView.Active();
            sortView.Active();

            btnBack.gameObject.SetActive( true);
            btnStore.gameObject.SetActive( true);
        }
	
		/// <summary>
		/// Forwards a store press, with the sender GameObject, as EVENT.Store.
		/// </summary>
		public void OnStore( GameObject go)
		{
			DoEvent< EVENT>( EVENT.Store, go);
		}

		public void OnBack( GameObject go)
		{
			DoEvent( SYSTEM_EVENT.Back, go);
		}
    }
}
