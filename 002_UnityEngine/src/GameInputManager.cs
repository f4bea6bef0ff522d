/*
 * Turns pointer, keyboard and scroll input into page-advance and history-scroll events. LinkEnter
 * and LinkExit events on LinkEventListenTarget track whether the pointer is over a link, and
 * Update advances only when it is over neither a link nor UI. NextPage sends NextPage to
 * DispatchTarget and the game session, or, while WaybackMachine shows history and force is false,
 * asks to return to the current page.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;

public class GameInputManager : MonoBehaviour {
	
	public GameObject LinkEventListenTarget;
	public GameObject DispatchTarget;

	private bool OverUI;
	private bool OverLink;

	private void Awake() {
		EventSystem.Connect(LinkEventListenTarget, "LinkEnter", OnLinkEnter);
		EventSystem.Connect(LinkEventListenTarget, "LinkExit", OnLinkExit);
		EventSystem.Connect(Game.GameSession, "TriggerNextPage", OnTriggerNextPage);
	}

	private void OnEnable() {
		EventSystem.Disconnect(Game.GameSession, "LogicUpdate", OnLogicUpdate);
	}

	private void OnDisable() {
		EventSystem.Connect(Game.GameSession, "LogicUpdate", OnLogicUpdate);
	}

	private void OnLogicUpdate(EventData obj) {
		if (InputManager.IsInputTriggered(GlobalControls.NextPage)) {
			EventSystem.DispatchEvent(Game.GameSession, "SetUIOn");
		}
	}

	private void OnTriggerNextPage(EventData obj) {
		NextPage(true);
	}

	private void OnLinkEnter(EventData data) {
		OverLink = true;
	}

	private void OnLinkExit(EventData data) {
		OverLink = false;
	}

	private void Update() {
		// True when the pointer is over a UI object or the UI EventSystem has any selected object.
		OverUI = UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() || UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
		// While a room is loading or the game is paused, no paging or scrolling happens.
		if (RoomManager.IsRoomBeingLoaded || Game.Paused) {
			return;
		}

		bool overEitherOption = OverLink || OverUI;
		if (!overEitherOption) {
			//The order of these is very important
			bool skipDown = InputManager.IsInputDown(GlobalControls.Skip);
			// The non-short-circuit | evaluates both inputs every frame, so the NextPage trigger
			// is still polled while Skip is down.
			if (InputManager.IsInputTriggered(GlobalControls.NextPage) | skipDown) {
				NextPage();
			}
		}
		Vector2 scrollDelta = Input.mouseScrollDelta;
		if (scrollDelta.y > 0 || InputManager.IsInputTriggered(GlobalControls.PageUp)) {
			WaybackMachine.Instance.OnPageUp();
			// Returning keeps one frame from paging both up and down.
			return;
		}
		if (scrollDelta.y < 0 || InputManager.IsInputTriggered(GlobalControls.PageDown)) {
			WaybackMachine.Instance.OnPageDown();
		}
	}

	public void NextPage(bool force = false) {
		if (!WaybackMachine.Instance.IsInHistory || force) {
			EventSystem.DispatchEvent(DispatchTarget, "NextPage");
			EventSystem.DispatchEvent(Game.GameSession, "NextPage");
		}
		else {
			EventSystem.DispatchEvent(Game.GameSession, "SetWaybackToCurrentPage");
		}
	}

		/// <summary>
		/// 	Currently not used, but can be later.
		/// 	Runs a ray cast from the position of the mouse to see if that point is over a 2d collider.
		/// 	If it is, return true
		/// </summary>
	private bool IsGameObjectHitByMouse() {
		Ray worldRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit2D hit = Physics2D.Raycast(worldRay.origin, worldRay.direction);
		// Hits on objects tagged DontBlockTextProgression do not count as blocking.
		if (hit && hit.transform.tag != "DontBlockTextProgression") {
			return true;
		}
		return false;
	}
}
