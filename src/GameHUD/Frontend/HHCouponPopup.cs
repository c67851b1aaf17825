/*
 * Runs a serial-code entry popup. On Start it registers itself in the frontend controller's
 * open-popup list, then Init finds the child input field and wires the child buttons by name.
 * OnDestroy removes that list entry again. Confirming with an empty field raises an OK-only
 * warning box, while Exit buttons and any child event trigger destroy the popup.
 */
using UnityEngine;
using System.Linq;	// OrderBy 계열 Method Query

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHCouponPopup: HHPopupBase {
		#region Member field
		private UIInput _inputSerial = null;
		#endregion

		#region Engine Method
		private void Start()
		{
			// The cast yields null for a missing or non-frontend controller, and in that case the
			// popup is never added to OpenedPopupList.
			if( HudCtrl as HHFrontendController != null ) {				
				(HudCtrl as HHFrontendController).OpenedPopupList.Add( gameObject, true );
			}
			Init();
		}

		private void OnDestroy()
		{
			if( HudCtrl as HHFrontendController != null ) {
				(HudCtrl as HHFrontendController).OpenedPopupList.Closed( gameObject );
			}
		}
		#endregion
		
		#region protected Method
		protected void Init()
		{
			_inputSerial = GetComponentInChildren<UIInput>();
			UIButton[] listButtons = GetComponentsInChildren<UIButton>();
			foreach(UIButton btn in listButtons) {
					// Names are matched by substring, and Exit is tested first, so a button whose
					// name contains both words gets only the exit handler.
					if( btn.name.Contains("Exit") ) {
							// EventDelegate binds by method name as a string, so renaming
							// OnClickedExit or OnClickedConfirm breaks these bindings.
							btn.onClick.Add( new EventDelegate(this, "OnClickedExit"));
					}
					else if( btn.name.Contains("Confirm") ) {
							btn.onClick.Add( new EventDelegate(this, "OnClickedConfirm"));
					}
			}
			// popup이 올라와 있어도 침범하지 않는 상태라면 스스로 사라지도록 처리
			UIEventTrigger trigger = GetComponentInChildren<UIEventTrigger>();
			if( trigger != null ) {
					// Clicks on the event trigger close the popup through the same handler as the
					// Exit button.
					trigger.onClick.Add( new EventDelegate( this, "OnClickedExit" ));
			}
		}

		protected void ShowWarningMessage()
		{
			// 메세지창 생성은 Frontend에서 초기화
			HHPopupMessage temp = HudCtrl.NewMessageBox();

			if( temp != null ) {
				temp.InitLocalizedText( "GAMESTART_PLAYTICKET_WARNING", (int)HHPopupMessage.TYPE.BUTTON_OK );
				// The box's close button is wired to the box's own close method.
				temp.AddDelegate( HHPopupMessage.eButtonType.PopupClose, new EventDelegate.Callback( temp.onClickedPopupClose) );
			}
		}
		#endregion

		#region Public Method

		public void OnClickedExit()
		{
			Destroy( this.gameObject );
		}

		public void OnClickedConfirm()
		{
			// An empty string goes to the warning box.
			if( _inputSerial.value.Length <= 0 ) {
				ShowWarningMessage();
				return;
			}
		}
		#endregion
	}
}
