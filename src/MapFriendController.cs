/*
 * Places friend markers on the map stage each friend will play next, and fans a stage's markers
 * out or folds them back when the player taps them. friendsObjects maps a stage id to its markers
 * in grid order, and stateInfo holds each stage's fold state; both feed GetDefaultFriendPos. The
 * markers are built once, either at registration or at sync preparation depending on
 * LocaleConfig.delayInit. They are rebuilt fully on a status refresh and updated one by one when
 * the active friend list changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Melvezo;
using WaterToss;
using WaterToss;
using Cloud;

/// <summary>
/// Must be registered with an injected MapController and the scene's friend root, because marker
/// placement reads each stage's root position and setup.
/// </summary>
public class MapFriendController : Module
{
	private enum State
	{
		Folded,
		Moving,
		Spreaded,
	}
	
	const float baseUpperOffset = 0.061f;
	const float baseUpperOffsetForSmallItem = 0.03f;
	const float baseUpperOffsetForPinball = 0.0675f;
	const float friendAddOffsetX = 0.040f;
	const float friendAddOffsetY = 0.050f;
	const float baseFriendOffsetX = 0.010f;
	const float baseFriendOffsetY = 0.000f;
	/// <summary>
	/// Markers per grid row; index 5 lands in column 1 of row 1.
	/// </summary>
	const int	friendMaxXGridCount = 4;
	/// <summary>
	/// Fan animation length in seconds; at 4 per second of movement it covers about one full offset
	/// before UpdatePos snaps the markers into place.
	/// </summary>
	const float friendHoppingDuration = 0.25f;
	
	[Injection(false)]
	private MapController mapController;
	
	[SceneInjection("MapRoot", "Friends")]
	private Transform friendsRoot;
	
	[SceneInjection("MapRoot", "tk2dCamera")]
	private tk2dCamera tk2dCamera;
	
	
	/// <summary>
	/// Stage id to marker list; a marker's list position is its grid index in GetDefaultFriendPos.
	/// </summary>
	private Dictionary<int, List<UIMapFriendInfoObject>> friendsObjects = new Dictionary<int, List<UIMapFriendInfoObject>>();
	private Dictionary<int, State> stateInfo = new Dictionary<int, State>();
	
	/// <summary>
	/// Guards against a second full build, and makes friend-change messages wait until the first
	/// build has run.
	/// </summary>
	private bool hasInited = false;
	
	public override void OnRegistered()
	{
		base.OnRegistered();
		
		if (!LocaleConfig.delayInit) {
			InitFriendObjects();
		}
	}
	
	public override void Update()
	{
		base.Update();
	}
	
	[Handler(HandlerPriority.Late)]
	public void Handler_LoginController_PrepareSync(LoginController.PrepareSync msg)
	{
		if (LocaleConfig.delayInit) {
			InitFriendObjects();
		}
	}
	
	[Handler]
	void Handler_MapController_CustomCell_DownloadImage(Person.ProfileLoaded msg)
	{
		// Checks every stage list, stopping within a list at the first marker whose person is the
		// loaded profile.
		foreach (List<UIMapFriendInfoObject> list in friendsObjects.Values) {
			foreach (UIMapFriendInfoObject obj in list) {
				if (obj.Person == msg.Profile) {
					obj.UpdateLoadedImage(msg.Profile.GetProfileTexture());
					break;
				}
			}
		}
	}
	
	[Handler("Map")]
	public void Handler_Map_UIELayerManager_Showed(UIELayerManager.Showed msg)
	{
		friendsRoot.gameObject.SetActive(msg.isVisible);
	}
	
	[Handler("Refresh")]
	void Handler_QueryStatus(QueryStatusEx.Response msg)
	{
		if (!msg.hasNoError) {
			return;
		}
		
		// Despawns every marker, then rebuilds all of them from the current active friends.
		AddFriendObjects(Model.UserInfo.ActiveFriends, true);
	}

	[Handler]
	void Handler_ActiveFriendsChanged(UserInfo.ActiveFriendsChanged msg) {
		// Changes before the first build are skipped, because that build reads the whole active
		// friend list anyway.
		if (!hasInited) {
			return;
		}
		if (msg.Add!=null && 0<msg.Add.Count) {
			AddFriendObjects(msg.Add);
		}
		if (msg.Del!=null && 0<msg.Del.Count) {
			RemoveFriendObjects(msg.Del);
		}
	}

	[Handler]
	public void Handler_MapUIController_ScreenPressed(MapUIController.PressedMapObject msg)
	{
		string name = msg.m_pressed_target.name;
		if (name.StartsWith("MapFriend")) {
			// Marker objects are named "MapFriend" plus the stage id, so the nine-character prefix
			// is cut off; "MapFriend12" yields "12".
			string tmp = name.Substring(9);
			int id = tmp.ToInt(1);
			
			// A tap during a stage's fan animation is ignored.
			if (CanStartFriendAnimation(id)) {
				componentProc.StartCoroutine(StartFriendAnimation(id));
			}
		}
	}
	
	public List<UIMapFriendInfoObject> GetFriends(int stageId)
	{
		if (friendsObjects.ContainsKey(stageId)) {
			return friendsObjects[stageId];
		}
		return null;
	}
	
	public bool HasFriends(int stageId)
	{
		if (!friendsObjects.ContainsKey(stageId)) {
			return false;
		}
		
		if (friendsObjects[stageId].Count<=0) {
			return false;
		}
		
		return true;
	}
	
	public void UpdatePos(int stageId) {
		if (!HasFriends(stageId)) {
			return;
		}
		
		MapController.Stage stage = mapController.GetStage(stageId);
		
		if (stage == null) {
			return;
		}
		
		if (stage.Root == null) {
			return;
		}
		
		List<UIMapFriendInfoObject> friends = GetFriends(stageId);
		for (int i=0; i<friends.Count; ++i) {
			Vector3 defaultFriendPos = GetDefaultFriendPos(stage, i);
			friends[i].transform.localPosition = defaultFriendPos;
		}
	}
	
	void InitFriendObjects()
	{
		if (hasInited) {
			return;
		}

		AddFriendObjects(Model.UserInfo.ActiveFriends);

		hasInited = true;
	}
	
	void AddFriendObjects(List<Person> persons, bool clear = false) {
		if (clear) {
			Clear();
		}
		
		foreach (Person p in persons) {
			// A friend is shown on the stage after their highest one, capped at the last playable
			// stage; MaxStage 7 puts them on stage 8.
			int stageId = Math.Min(p.MaxStage + 1, Model.GameInfo.MaximumPlayableStageCount);
			
			GameObject go = Helper.SpawnPooledPrefabObject("UI", "MapFriendInfo_Prefab", "MapController.AddFriendsObjects()");
			go.transform.parent = friendsRoot;
			go.name = "MapFriend" + stageId.ToString();
			
			UIMapFriendInfoObject obj = go.GetComponent<UIMapFriendInfoObject> ();
			obj.Person = p;
			
			List<UIMapFriendInfoObject> list;
			if(friendsObjects.ContainsKey(stageId))
			{
				list = friendsObjects[stageId];
				list.Add(obj);
			}
			else
			{
				list = new List<UIMapFriendInfoObject>();
				list.Add(obj);
				friendsObjects.Add(stageId, list);
			}
			
			// An existing fold state is kept, so a stage that was fanned out stays fanned out
			// after markers are added.
			stateInfo.AddIfNotExist(stageId, State.Folded);
			mapController.UpdateStageState(stageId, false, true);
		}
		
		// Every stage is repositioned, not only the ones touched, since any stage's list may have
		// grown.
		foreach (int stageId in friendsObjects.Keys) {
			UpdatePos(stageId);
		}
	}
	
	void RemoveFriendObjects(List<Person> persons) {
		foreach (Person p in persons) {
			foreach (KeyValuePair<int, List<UIMapFriendInfoObject>> kvp in friendsObjects) {
				// Finds the marker by person id in each stage list; the first match is despawned
				// and the search for that person ends.
				UIMapFriendInfoObject obj = kvp.Value.Find(x => x.Person.Id == p.Id);
				if (obj != null) {
					Helper.DespawnPooledPrefabObject("UI", obj.gameObject);
					
					kvp.Value.Remove(obj);
					
					if (kvp.Key > WaterToss.Model.GameInfo.NextStage) {
						MapController.Stage stage = mapController.GetStage(kvp.Key);
						stage.Setup.UpdateStage(false, false);
					}
					
					UpdatePos(kvp.Key);
					break;
				}
			}
		}
	}
	
	void Clear()
	{
		foreach (KeyValuePair<int, List<UIMapFriendInfoObject>> kvp in friendsObjects) {
			foreach (UIMapFriendInfoObject obj in kvp.Value) {
				Helper.DespawnPooledPrefabObject("UI", obj.gameObject);
			}
			
			if (kvp.Key > WaterToss.Model.GameInfo.NextStage) {
				MapController.Stage stage = mapController.GetStage(kvp.Key);
				if (stage == null) {
					return;
				}
				stage.Setup.UpdateStage(false, false);
			}
		}
		// stateInfo is not cleared, so each stage's fold state carries over into the rebuild.
		friendsObjects.Clear();
	}
	
	IEnumerator StartFriendAnimation(int stageId)
	{
		// A stage with no state, or a folded one, will fan out; a spread one will fold back.
		State state = State.Folded;
		if (!stateInfo.ContainsKey(stageId)) {
			state = State.Spreaded;
		} else if (stateInfo[stageId] == State.Folded) {
			state = State.Spreaded;
		}
		
		List<UIMapFriendInfoObject> friends = GetFriends(stageId);
		
		// Offsets match the spread offsets in GetDefaultFriendPos, negated when folding, so each
		// marker moves toward its final spot.
		List<Vector2> offsetX = new List<Vector2>();
		for (int i=0; i<friends.Count; ++i) {
			Vector2 baseOffsetX = new Vector2();
			int xEntry = i % friendMaxXGridCount;
			int yEntry = i / friendMaxXGridCount;
			baseOffsetX.x = friendAddOffsetX * xEntry;
			baseOffsetX.y = friendAddOffsetY * yEntry;
			if (state == State.Folded) {
				baseOffsetX = -baseOffsetX;
			}
			offsetX.Add(baseOffsetX);
		}
		
		// Moving blocks further taps on this stage until the animation ends.
		stateInfo[stageId] = State.Moving;
		
		float curFriendHoppingDuration = 0.0f;
		while (curFriendHoppingDuration < friendHoppingDuration) {
			curFriendHoppingDuration += Time.deltaTime;
			
			float moveValue = Time.deltaTime * 4f;
			for (int i=0; i<friends.Count; ++i) {			
				Vector3 pos = friends[i].transform.localPosition;
				pos.x += offsetX[i].x * moveValue;
				pos.y += offsetX[i].y * moveValue;
				friends[i].transform.localPosition = pos;
			}
			yield return 0;
		}
		
		stateInfo[stageId] = state;
		
		// Snaps markers to their exact positions for the new state, removing any drift from frame
		// timing.
		UpdatePos(stageId);
		yield return null;
	}
	
	bool CanStartFriendAnimation(int stageId)
	{
		if (!stateInfo.ContainsKey(stageId)) {
			return true;
		}
		
		if (stateInfo[stageId] != State.Moving) {
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Worked example for index 5 on a plain stage with no clear record: y gets 0.061, x gets 0.010
	/// from column 1, and y gets nothing from row 1. If spread, 0.040 is added to x and 0.050 to y.
	/// z becomes 0.005.
	/// </summary>
	Vector3 GetDefaultFriendPos(MapController.Stage stage, int index)
	{
		Vector3 defaultPos = stage.Root.localPosition;
		
		defaultPos.y += baseUpperOffset;
		
		// Pinball stages lift markers by their own amount; otherwise stages with a clear record
		// get the smaller lift.
		if (stage.Setup.Type == MapStageSetup.StageKind.Pinball) {
			defaultPos.y += baseUpperOffsetForPinball;
		}else if (Model.GameInfo.DictReadOnlyClearRecordInfo.ContainsKey(stage.StageNumber)) {
			defaultPos.y += baseUpperOffsetForSmallItem;
		}
				
		int xEntry = index % friendMaxXGridCount;
		int yEntry = index / friendMaxXGridCount;
		defaultPos.x += baseFriendOffsetX * xEntry;
		defaultPos.y += baseFriendOffsetY * yEntry;
		
		if (stateInfo.ContainsKey(stage.StageNumber) && stateInfo[stage.StageNumber] == State.Spreaded) {
			defaultPos.x += friendAddOffsetX * xEntry;
			defaultPos.y += friendAddOffsetY * yEntry;
		}
		
		// Each marker gets its own depth by index, so markers in a stack never share a z value.
		defaultPos.z = index / 1000f;
		
		return defaultPos;
	}
}
