/*
 * Builds a random dungeon level on a square grid, one step per frame, and then serves as the live
 * map for the running game. Start sizes the grid from the floor number, and Update drives a state
 * machine in a fixed order: carve rooms, lay the floor, join rooms with tractors, add noise, mark
 * enemies, items, player and exit, then instantiate one row per frame. After that, other scripts
 * query and update the grid through the public accessors. Fog of war works through per-cell
 * darkness blocks that PlayerSees hides and CantSee shows again. Enemies are also respawned here
 * over time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Hash = Boo.Lang.Hash;

/// <summary>
/// Holds the level map and the generation state machine. Most grids are square arrays of side
/// totalDim, indexed [x, z] in world units, so cell (x, z) sits at world position (x, 0, z).
/// </summary>
[Serializable]
public class scriptLevelCreate : MonoBehaviour {
	public bool dontGenerate;
	public int numRooms = 10;
	public GameObject tractor;
	/// <summary>
	/// Prefabs indexed by cell kind minus one, so the first kind above Blank uses element 0.
	/// </summary>
	public Transform[] objectKey;
	public Transform floor;
	public Transform darkness;
	public Material semidarkness;
	/// <summary>
	/// Static, so it persists across scene loads. It is incremented once per generated level, so -1
	/// means no level has been built yet.
	/// </summary>
	[NonSerialized]
	private static int floorNumber = -1;
	public GameObject loadingScreen;
	/// <summary>
	/// Indexed by floorNumber, which Start clamps to the last entry, so deeper floors reuse the
	/// final list.
	/// </summary>
	public LevelEnemiesList[] enemiesPerLevel;
	public TextureList[] wallTexturesByStage;
	public Color[] wallColorsByStage;
	public Texture2D[] floorTexturesByStage;
	public Color[] floorColorsByStage;
	private Transform player;
	private scriptLoSFeelers feelers;
	private scriptPlayerController playerCtrl;
	/// <summary>
	/// Current generation step; Update runs the step named here each frame.
	/// </summary>
	private LevelCreatorState state = LevelCreatorState.Initial;
	private Bounds totalSize;
	private Bounds allowedSize;
	private Bounds[] rooms;
	/// <summary>
	/// Cell kind per grid cell. Everything starts as Wall and is carved to Blank, then marked with
	/// enemies, items, player and exit before BuildRow instantiates it.
	/// </summary>
	private ObjectKeyNames[,] levelMap;
	/// <summary>
	/// Static objects instantiated for cells, filled lazily by InstantiateAt.
	/// </summary>
	private Transform[,] levelMapObjects;
	/// <summary>
	/// Enemies, destructables and the player, keyed by current cell. Movers report their moves
	/// through updateLevelMovingObjects.
	/// </summary>
	private Transform[,] levelMovingObjects;
	private bool[,] levelMapSeen;
	/// <summary>
	/// One darkness object per cell; an active block means that cell is hidden.
	/// </summary>
	private Transform[,] darknessBlocks;
	private List<Transform> currentEnemies;
	/// <summary>
	/// Maps a room index to true when it is joined to room 0's network, or to an int index into
	/// nations when it belongs to a group not yet joined.
	/// </summary>
	private Hash connectedRooms = new Hash();
	private Dictionary<Vector3, bool> doorWaypoints;
	private List<GameObject> tractors;
	/// <summary>
	/// Pairwise room-centre distances, with -1 meaning not computed yet; loadDistance fills them on
	/// demand.
	/// </summary>
	private List<float[]> roomDistances;
	/// <summary>
	/// Rooms whose centres are at most this far apart count as close in the first connection pass.
	/// </summary>
	private int roomDistanceThreshold;
	/// <summary>
	/// Each list holds the room indices of one group joined together but not yet joined to room 0.
	/// </summary>
	private List<List<int>> nations;
	/// <summary>
	/// Next grid row for BuildRow to instantiate.
	/// </summary>
	private int buildingRow;
	private int noiseAdded;
	/// <summary>
	/// Number of noise steps to take; 0 means not chosen yet.
	/// </summary>
	private int noiseToAdd;
	private scriptLoadingScreen loadingBar;
	private LayerMask originalCullMask;
	private int roomSizeMin = 3;
	private int roomSizeMax = 20;

	// Use this for initialization
	public virtual void Start () {
		// Saved so the ClearLoadingScreen step can restore the camera after generation.
		originalCullMask = Camera.main.cullingMask;
		if (dontGenerate) {
			// With generation skipped, the map arrays stay null, so the accessors that guard
			// against null return defaults.
			state = LevelCreatorState.ActivatePlayer;
		} else {
			if (loadingScreen) {
				loadingScreen.SetActive(true);
				loadingBar = loadingScreen.GetComponent<scriptLoadingScreen>();
				// During generation the camera renders only the LoadingScreen layer.
				Camera.main.cullingMask = (1 << LayerMask.NameToLayer("LoadingScreen"));
			}

			floorNumber++;
			floorNumber = Mathf.Min(floorNumber, enemiesPerLevel.Length - 1);
			// The integer Range excludes its maximum. On floor 0 it gives 1 to 4, which is scaled
			// by 1 to 2 and rounded, giving 1 to 8 rooms.
			numRooms = Mathf.RoundToInt(UnityEngine.Random.Range(1, 5 + (floorNumber / 5)) * UnityEngine.Random.Range(1f, 2f));
			float rootNumRooms = Mathf.Sqrt(numRooms);
			// Side grows with the square root of the room count. For example, 4 rooms gives root
			// 2, so the side is 40 to 79 cells.
			int totalDim = (int)UnityEngine.Random.Range(rootNumRooms * 20, rootNumRooms * 40);
			if (numRooms == 1) {
				this.roomSizeMin = totalDim / 2;
				this.roomSizeMax = totalDim - 3;
			} else if (numRooms == 2) {
				this.roomSizeMin = totalDim / 4;
				this.roomSizeMax = totalDim - 3;
			} else {
				// For 3 or more rooms, roomSizeMin keeps its default of 3. For example, side 60
				// with 4 rooms gives a max of round(60 / 3) = 20.
				this.roomSizeMax = Mathf.RoundToInt(totalDim / (1.5f * rootNumRooms));
			}
			// totalSize spans cells 0 to totalDim-1. allowedSize is two cells smaller and shares
			// its centre, so IsInBounds leaves out the outer ring of cells.
			totalSize = new Bounds(new Vector3((totalDim - 1) / 2f, 0, (totalDim - 1) / 2f), new Vector3(totalDim - 1, 0, totalDim - 1));
			allowedSize = new Bounds(new Vector3((totalDim - 1) / 2f, 0, (totalDim - 1) / 2f), new Vector3(totalDim - 3, 0, totalDim - 3));
			
			levelMap = new ObjectKeyNames[totalDim, totalDim];
			levelMapObjects = new Transform[totalDim, totalDim];
			levelMovingObjects = new Transform[totalDim, totalDim];
			levelMapSeen = new bool[totalDim, totalDim];
			darknessBlocks = new Transform[totalDim, totalDim];
			for (int i = 0; i < totalDim; i++) {
				for (int j = 0; j < totalDim; j++) {
					levelMap[i, j] = ObjectKeyNames.Wall;
				}
			}
			// For example, side 60 makes rooms within 12 units of each other count as close.
			roomDistanceThreshold = totalDim / 5;
			doorWaypoints = new Dictionary<Vector3, bool>();

			state = LevelCreatorState.CreateRooms;
		}

	}
	
	// Update is called once per frame
	public virtual void Update () {
		// Each case does one step and sets the next state, so generation is spread across frames
		// and loading bar progress is shown between steps.
		switch (state) {
		case LevelCreatorState.CreateRooms:
			CreateRooms();
			break;
		case LevelCreatorState.LayFloor:
			LayFloor();
			break;
		case LevelCreatorState.ConnectRoomsFirstPass:
			ConnectRoomsFirstPass();
			break;
		case LevelCreatorState.ConnectRoomsSecondPass:
			ConnectRoomsSecondPass();
			break;
		case LevelCreatorState.ConnectRoomsThirdPass:
			ConnectRoomsThirdPass();
			break;
		case LevelCreatorState.Tractors:
			// Tractors are removed from this list through RemoveTractor, and the level moves on
			// only once none remain.
			if (tractors.Count == 0) {
				state = LevelCreatorState.AddNoise;
			}
			break;
		case LevelCreatorState.AddNoise:
			AddNoise();
			break;
		case LevelCreatorState.AddEnemies:
			AddEnemies();
			break;
		case LevelCreatorState.AddItems:
			AddItems();
			break;
		case LevelCreatorState.CreateKeyItems:
			CreateKeyItems();
			break;
		case LevelCreatorState.MakeBorders:
			MakeBorders();
			break;
		case LevelCreatorState.Building:
			BuildRow();
			break;
		case LevelCreatorState.ActivatePlayer:
			ActivatePlayer();
			break;
		case LevelCreatorState.ClearLoadingScreen:
			if (loadingScreen) loadingScreen.SetActive(false);
			Camera.main.cullingMask = originalCullMask;
			state = LevelCreatorState.Finished;
			break;
		}
	}

	public virtual LevelCreatorState getState() {
		return state;
	}

	public virtual ObjectKeyNames getLevelMap(int x, int y) {
		return this.levelMap[x, y];
	}
	
	public virtual bool getLevelMapSeen(int x, int y) {
		return this.levelMapSeen[x, y];
	}


	public virtual int getDim() {
		// The grid is square, so dimension 0 gives the side.
		return this.levelMap.GetLength(0);
	}

	public virtual int getDim(int d) {
		return this.levelMap.GetLength(d);
	}

	public virtual Transform getLevelMovingObject(int x, int y)
	{
		// Null when dontGenerate skipped building the map.
		if (levelMovingObjects == null) {
			return null;
		}
		return this.levelMovingObjects [x, y];
	}

	public virtual void updateLevelMovingObjects(int x, int y, Transform obj) {
		if (levelMovingObjects != null) {
			this.levelMovingObjects [x, y] = obj;
		}
	}

	public static int getFloorNumber() {
		// Returns a 1-based floor number for display; the stored value is 0-based.
		return floorNumber + 1;
	}

	public static void ResetFloorNumber() {
		floorNumber = -1;
	}

	private int GetFloorTier() {
		// Groups floors in fives: floors 0 to 4 are tier 0, floor 7 is tier 1.
		return floorNumber / 5;
	}

	public static float getSpellLevel() {
		// For example, on floor 0 the value is 3 × [0.75, 1.25] × [0.8, 1.33], about 1.8 to 5, and
		// then raised to at least 3.
		return Mathf.Max((3 + floorNumber) * UnityEngine.Random.Range(0.75f, 1.25f) * UnityEngine.Random.Range(0.8f, 1.33f), 3f);
	}

	public virtual void UpdateLoadingBar(float loadedAmount) {
		if (loadingBar) {
			loadingBar.setLoaded(loadedAmount);
		}
	}

	public virtual void AddToLoadingBar(float loadedAmount) {
		if (loadingBar) {
			loadingBar.addLoaded(loadedAmount);
		}
	}

	public virtual bool ClearRoom(Bounds room)
	{
		int i;
		int j;
		bool clearedSomething = false;
		// Min is truncated to int and max is compared inclusively, so every cell inside the room's
		// bounds, edges included, becomes Blank.
		for (i = (int)room.min.x; i <= room.max.x; i++) {
			for (j = (int)room.min.z; j <= room.max.z; j++) {
				levelMap[i, j] = ObjectKeyNames.Blank;
			}
		}
		return clearedSomething;
	}
	
	public virtual void ClearPosition(int i, int j) {
		levelMap[i, j] = ObjectKeyNames.Blank;
	}
	
	public virtual void loadDistance(int i, int j) {
		// Memoised: -1 marks an uncomputed pair, and both [i][j] and [j][i] are filled at once
		// since distance is symmetric.
		if (roomDistances[i][j] == -1) {
			if (i == j) {
				roomDistances[i][j] = 0;
			} else {
				roomDistances[i][j] = roomDistances[j][i] = Vector3.Distance(rooms [i].center, rooms [j].center);
			}
		}
	}

	public virtual int[] roomsByCloseness(int i) {
		// Keyed by distance so that the sorted distance list can be turned back into room indices.
		// Room i comes first with distance 0.
		Hash closenessToRoom = new Hash();
		for (int j = 0; j < rooms.Length; j++) {
			loadDistance(i, j);
			closenessToRoom[roomDistances[i][j]] = j;
		}
		ArrayList distances = new ArrayList(roomDistances[i]);
		distances.Sort();
		ArrayList roomsSortedByCloseness = new ArrayList();
		foreach (float distance in distances) {
			roomsSortedByCloseness.Add(closenessToRoom[distance]);
		}
		return (int[])roomsSortedByCloseness.ToArray(typeof(int));
	}

	public virtual int[] closeRooms(int i) {
		ArrayList closeRooms = new ArrayList();
		// Returns every other room within roomDistanceThreshold of room i, loading each distance
		// first.
		for (int j = 0; j < roomDistances[i].Length; j++) {
			loadDistance(i, j);
			if (i != j && roomDistances[i][j] <= roomDistanceThreshold) {
				closeRooms.Add(j);
			}
		}
		return (int[])closeRooms.ToArray(typeof(int));
	}

	public virtual int[] binaryAnd(int[] arr1, int[] arr2) {
		// Keeps the elements of arr1 that also occur in arr2, in arr1's order.
		ArrayList newArray = new ArrayList(arr2);
		ArrayList roomsConnected = new ArrayList();
		foreach (int room in arr1) {
			if (newArray.Contains(room)) {
				roomsConnected.Add(room);
			}
		}
		return (int[])roomsConnected.ToArray(typeof(int));
	}

	public virtual int[] binaryAndNot(int[] arr1, int[] arr2) {
		// Keeps the elements of arr1 that do not occur in arr2.
		ArrayList newArray = new ArrayList(arr2);
		ArrayList roomsConnected = new ArrayList();
		foreach (int room in arr1) {
			if (!newArray.Contains(room)) {
				roomsConnected.Add(room);
			}
		}
		return (int[])roomsConnected.ToArray(typeof(int));
	}

	public virtual int[] connectedRoomsArray() {
		ArrayList connectedRoomsArray = new ArrayList();
		object room;
		IEnumerator enumerator = connectedRooms.Keys.GetEnumerator();
		while (enumerator.MoveNext()) {
			room = enumerator.Current;
			// Only keys whose value is true are listed. Rooms that hold a group index are left
			// out.
			if (object.Equals(connectedRooms[room], true)) {
				connectedRoomsArray.Add(room);
			}
		}
		return (int[])connectedRoomsArray.ToArray(typeof(int));
	}

	public virtual int[] unconnectedRoomsArray() {
		List<int> unconnectedRoomsArray = new List<int>();
		object room;
		IEnumerator enumerator = connectedRooms.Keys.GetEnumerator();
		while (enumerator.MoveNext()) {
			room = enumerator.Current;
			// Lists rooms that hold a group index. Rooms with no entry in connectedRooms are not
			// keys and so are never listed.
			if (!object.Equals(connectedRooms[room], true)) {
				unconnectedRoomsArray.Add((int)room);
			}
		}
		return unconnectedRoomsArray.ToArray();
	}

	public virtual void AddRoomToNationNum(int room, int nationNum) {
		// Re-pointing the room is enough to move it. It stays in any earlier group list, but
		// connectedRooms decides its current group.
		connectedRooms[room] = nationNum;
		nations[nationNum].Add(room);
	}

	public virtual void ConnectRooms(Bounds fromRoom, Bounds toRoom) {
		// Overlapping rooms already share carved cells, so no corridor is needed.
		if (fromRoom.Intersects(toRoom)) {
			return;
		}
		GameObject theTractor = Instantiate(this.tractor) as GameObject;
		// The tractor is given both rooms and this creator, and the Tractors state waits until it
		// is removed from the list.
		theTractor.GetComponent<scriptTractor>().Init(fromRoom, toRoom, this);
		tractors.Add(theTractor);
	}

	public virtual void RemoveTractor(GameObject tractor) {
		tractors.Remove(tractor);
	}

	public virtual bool IsInBounds(int x, int y) {
		// The map is flat, so y is passed as z of a Vector3 with y = 0.
		return allowedSize.Contains(new Vector3(x, 0, y));
	}

	public virtual void PlayerLooks() {
		// The feelers are looked up once, on first use after the player exists.
		if (player && !feelers) {
			feelers = player.GetComponentInChildren<scriptLoSFeelers>();
		}
		if (feelers) {
			feelers.CheckVision();
		}
	}
	
	public virtual ObjectKeyNames PlayerSees (int x, int y)
	{
		scriptFoundObject foundObject = null;
		// The first sighting of a cell destroys its mmQuad child and swaps in the semidarkness
		// material. A cell darkened again later by CantSee then shows as semidark.
		if (darknessBlocks [x, y] && darknessBlocks [x, y].gameObject.activeSelf) {
			if (!levelMapSeen [x, y]) {
				Transform child = darknessBlocks [x, y].FindChild ("mmQuad");
				if (child) {
					UnityEngine.Object.Destroy (child.gameObject);
				}
				darknessBlocks [x, y].GetComponentInChildren<Renderer> ().material = this.semidarkness;
			}
			darknessBlocks [x, y].gameObject.SetActive (false);
		}
		levelMapSeen [x, y] = true;
		// Objects deferred by BuildRow are created here the first time the cell is seen.
		if (levelMap [x, y] > ObjectKeyNames.Blank) {
			if (levelMapObjects [x, y] == null) {
				InstantiateAt (x, y);
			}
			foundObject = levelMapObjects [x, y] ? levelMapObjects [x, y].GetComponentInChildren<scriptFoundObject> () : null;
		}
		if (foundObject) {
			foundObject.Reveal ();
		}
		// Other movers on the cell re-check their own darkness; the player is skipped.
		if (levelMovingObjects [x, y] && levelMovingObjects [x, y] != player) {
			scriptActiveObject moveObject = levelMovingObjects [x, y].GetComponent<scriptActiveObject> ();
			if (moveObject) {
				moveObject.CheckDark ();
			}
		}
		// Cells outside allowedSize are always reported as Wall, even if the grid says otherwise.
		if (!IsInBounds (x, y) && levelMap [x, y] != ObjectKeyNames.Wall) {
			print ("Wait, why is this not a wall...");
			return ObjectKeyNames.Wall;
		} else {
			return levelMap [x, y];
		}
	}

	public virtual void CantSee (int x, int y) {
		if (darknessBlocks[x, y]) darknessBlocks[x, y].gameObject.SetActive(true);
		if (levelMovingObjects[x, y] && levelMovingObjects[x, y] != player) {
			scriptActiveObject moveObject = levelMovingObjects[x, y].GetComponent<scriptActiveObject>();
			if (moveObject) {
				moveObject.CheckDark();
			}
		}
	}

	public virtual bool IsDark(int x, int y) {
		// A cell with no darkness block counts as dark, so during generation, before BuildRow
		// makes the blocks, every cell is dark.
		return dontGenerate ? false : !darknessBlocks[x, y] || darknessBlocks[x, y].gameObject.activeSelf;
	}

	public virtual ObjectKeyNames AtMapPos(int x, int y) {
		// Outside allowedSize every position reads as Wall.
		if (IsInBounds(x, y)) {
			return levelMap[x, y];
		} else {
			return ObjectKeyNames.Wall;
		}
	}

	public virtual Transform ObjectAtMapPos(int x, int y) {
		if (IsInBounds(x, y)) {
			// Lazily creates the object for a marked cell. It then calls Start on any character or
			// active object so it is set up before the caller uses it.
			if (levelMapObjects[x, y] == null && levelMap[x, y] != ObjectKeyNames.Blank) {
				InstantiateAt(x, y);
				if (!levelMapObjects[x, y]) return null;
				scriptCharacter character = levelMapObjects[x, y].GetComponent<scriptCharacter>();
				if (character) character.Start();
				scriptActiveObject activeObj = levelMapObjects[x, y].GetComponent<scriptActiveObject>();
				if (activeObj) activeObj.Start();
			}
			return levelMapObjects[x, y];
		} else {
			return null;
		}
	}

	public virtual void SetAtMapPos(int x, int y, ObjectKeyNames key, Transform obj) {
		if (IsInBounds(x, y)) {
			levelMap[x, y] = key;
			levelMapObjects[x, y] = obj;
		}
	}

	public virtual bool CanMoveTo(int x, int y) {
		// A cell is free when it is not Wall and no mover is on it. Out-of-bounds cells read as
		// Wall and so are never free.
		bool ret = (AtMapPos(x, y) != ObjectKeyNames.Wall);
		if (ret) {
			ret = (this.getLevelMovingObject(x, y) == null);
		}
		return ret;
	}

	private bool IsInaccessible(int x, int y) {
		// True when every orthogonal neighbour that exists in the array is a Wall. Neighbours past
		// the grid edge are skipped.
		bool inaccessible = true;
		if (x > 0) {
			inaccessible = levelMap[x - 1, y] == ObjectKeyNames.Wall;
		}
		if (inaccessible && (x < levelMap.GetLength(0) - 1)) {
			inaccessible = levelMap[x + 1, y] == ObjectKeyNames.Wall;
		}
		if (inaccessible && (y > 0)) {
			inaccessible = levelMap[x, y - 1] == ObjectKeyNames.Wall;
		}
		if (inaccessible && (y < levelMap.GetLength(1) - 1)) {
			inaccessible = levelMap[x, y + 1] == ObjectKeyNames.Wall;
		}
		return inaccessible;
	}

	private void InstantiateAt(int x, int y) {
		if (levelMap[x, y] > ObjectKeyNames.Blank) {
			levelMapObjects[x, y] = Instantiate(
				objectKey[(int)levelMap[x, y] - 1],
				new Vector3(x, 0, y),
				objectKey[(int)levelMap[x, y] - 1].rotation) as Transform;
			// The spawned object is left in the scene but untracked, and the cell becomes Blank.
			if (levelMap[x, y] == ObjectKeyNames.Item) {
				//deal with item objects
				levelMapObjects[x, y] = null;
				levelMap[x, y] = ObjectKeyNames.Blank;
			} else if (levelMap[x, y] == ObjectKeyNames.Destructable) {
				//deal with destructable items
				levelMovingObjects[x, y] = levelMapObjects[x, y];
				levelMapObjects[x, y] = null;
				levelMap[x, y] = ObjectKeyNames.Blank;
			}
		}
	}

	private int MaxEnemies() {
		// For example, floor 0 with 4 rooms gives 2 + round(4 / 3) = 3.
		return 2 + Mathf.RoundToInt((floorNumber + numRooms) / 3f);
	}

	private Vector2 MapEnemy() {
		int roomNum;
		int safety;
		Vector3 randomEmptySpace;
		
		do {
			safety = 50;
			// Tries up to 50 times to pick a room that does not contain the player. During
			// generation the player is still null, so any room is taken.
			if (player && numRooms > 1) {
				while(true) {
					roomNum = UnityEngine.Random.Range(0, numRooms);
					safety--;
					if (!rooms[roomNum].Contains(player.position) || safety <= 0) break;
				}
			} else {
				roomNum = UnityEngine.Random.Range(0, numRooms);
			}
			safety = 50;
			// Tries up to 50 cells for one that is Blank, unoccupied and dark. The outer loop then
			// drops the darkness condition and repeats until a Blank, unoccupied cell is found.
			while(true) {
				randomEmptySpace = new Vector3(UnityEngine.Random.Range((int)rooms[roomNum].min.x, (int)rooms[roomNum].max.x + 1), 0, UnityEngine.Random.Range((int)rooms[roomNum].min.z, (int)rooms[roomNum].max.z + 1));
				safety--;
				if ((levelMap[(int)randomEmptySpace.x, (int)randomEmptySpace.z] == ObjectKeyNames.Blank &&
				    levelMovingObjects[(int)randomEmptySpace.x, (int)randomEmptySpace.z] == null &&
				    IsDark((int)randomEmptySpace.x, (int)randomEmptySpace.z)) || safety <= 0) break;
			}
		} while (!(levelMap[(int)randomEmptySpace.x, (int)randomEmptySpace.z] == ObjectKeyNames.Blank &&
		          levelMovingObjects[(int)randomEmptySpace.x, (int)randomEmptySpace.z] == null));
		
		levelMap[(int)randomEmptySpace.x, (int)randomEmptySpace.z] = ObjectKeyNames.Enemy;
		// Packs (x, z) into a Vector2, so the result's y component holds z.
		return new Vector2(randomEmptySpace.x, randomEmptySpace.z);
	}

	private void InstantiateEnemy(int x, int y) {
		if (levelMap[x, y] == ObjectKeyNames.Enemy) {
			// The cell goes back to Blank, so the enemy exists only in levelMovingObjects.
			levelMap[x, y] = ObjectKeyNames.Blank;
		}
		Transform[] levelEnemies = this.enemiesPerLevel[floorNumber].LevelEnemies;
		Transform enemyType = levelEnemies[UnityEngine.Random.Range(0, levelEnemies.Length)];
		levelMovingObjects[x, y] = Instantiate(enemyType, new Vector3(x, 0, y), enemyType.rotation) as Transform;
	}

	public virtual void SpawnNewEnemy() {
		Vector2 spawnPos = MapEnemy();
		InstantiateEnemy((int)spawnPos.x, (int)spawnPos.y);
	}

	public virtual void ConsiderSpawningEnemies() {
		if (dontGenerate) return;
		// Below the cap, each call spawns with a chance of 1 in (20 + current count). With 3
		// enemies that is 1 in 23.
		if (currentEnemies.Count < MaxEnemies() && UnityEngine.Random.Range(0, 20 + currentEnemies.Count) == 0) {
			SpawnNewEnemy();
		}
	}

	public virtual void RegisterEnemy(Transform newEnem) {
		// The list is created only by AddEnemies, so registration is ignored before generation
		// reaches that step or when it is skipped.
		if (this.currentEnemies != null) {
			this.currentEnemies.Add(newEnem);
		}
	}

	public virtual void UnregisterEnemy(Transform enem) {
		if (this.currentEnemies != null) {
			this.currentEnemies.Remove(enem);
		}
	}

	public virtual void EnemyHere(Vector3 pos) {
		if (player && !playerCtrl) {
			playerCtrl = player.GetComponent<scriptPlayerController>();
		}
		if (playerCtrl) {
			playerCtrl.EnemyHere(pos);
		}
	}

	/// <summary>
	/// Rooms may overlap, so a point can lie in several rooms or in none, for example in a
	/// corridor.
	/// </summary>
	public virtual List<Bounds> RoomsContainingPoint(Vector3 pos) {
		List<Bounds> roomsContainingPoint = new List<Bounds>();
		foreach (Bounds room in rooms) {
			if (room.Contains(pos)) {
				roomsContainingPoint.Add(room);
			}
		}
		return roomsContainingPoint;
	}

	public virtual List<Bounds> RoomsNotContainingPoint(Vector3 pos) {
		List<Bounds> roomsNotContainingPoint = new List<Bounds>();
		foreach (Bounds room in rooms) {
			if (!room.Contains(pos)) {
				roomsNotContainingPoint.Add(room);
			}
		}
		return roomsNotContainingPoint;
	}

	public virtual Vector3 RandomPointInSameRoom(Vector3 pos) {
		List<Bounds> roomsContainingPoint = RoomsContainingPoint(pos);
		// A point outside every room is returned unchanged.
		if (roomsContainingPoint.Count == 0) {
			return pos;
		}
		Bounds room = roomsContainingPoint[UnityEngine.Random.Range(0, roomsContainingPoint.Count)];
		Vector3 newPos;
		int safety = 50;
		while (true) {
			newPos = new Vector3(UnityEngine.Random.Range((int)room.min.x, (int)(room.max.x + 1)), 0, UnityEngine.Random.Range((int)room.min.z, (int)(room.max.z + 1)));
			safety--;
			// Up to 50 random cells are tried, and the original position is returned once the
			// tries run out.
			if (CanMoveTo((int)newPos.x, (int)newPos.z) || safety <= 0) break;
		}
		return safety == 0 ? pos : newPos;
	}

	public virtual Vector3 RandomPointInDifferentRoom(Vector3 pos) {
		List<Bounds> roomsNotContainingPoint = RoomsNotContainingPoint(pos);
		if (roomsNotContainingPoint.Count == 0) {
			// When every room contains the point, for example with a single room, this falls back
			// to a point in the same room.
			return RandomPointInSameRoom (pos);
		}
		Bounds room = roomsNotContainingPoint[UnityEngine.Random.Range(0, roomsNotContainingPoint.Count)];
		Vector3 newPos;
		int safety = 100;
		do {
			newPos = new Vector3(UnityEngine.Random.Range((int)room.min.x, (int)(room.max.x + 1)), 0, UnityEngine.Random.Range((int)room.min.z, (int)(room.max.z + 1)));
		} while (!CanMoveTo((int)newPos.x, (int)newPos.z) && --safety > 0);
		return safety == 0 ? pos : newPos;
	}

	public virtual void SetWallTextureForLevel(Material mat) {
		int floorTier = GetFloorTier();
		// A tier past the end of either array leaves that property of the material unchanged.
		if (this.wallTexturesByStage.Length > floorTier) {
			mat.mainTexture = this.wallTexturesByStage[floorTier].textures[UnityEngine.Random.Range(0, this.wallTexturesByStage[floorTier].textures.Length)];
		}
		if (this.wallColorsByStage.Length > floorTier) {
			mat.color = this.wallColorsByStage[floorTier];
		}
	}

	private void CreateRooms() {
		roomDistances = new List<float[]>();
		int totalDim = levelMap.GetLength(0);
		rooms = new Bounds[numRooms];
		for (int i = 0; i < numRooms; i++) {
			Vector3 roomLocation;
			if (numRooms == 1) {
				// With one room, its anchor stays near the origin corner so the room can stretch
				// across the grid.
				roomLocation = new Vector3(UnityEngine.Random.Range(1, 4), 0, UnityEngine.Random.Range(1, 4));
			} else {
				// The integer Range keeps anchors from 1 to totalDim-2.
				roomLocation = new Vector3(UnityEngine.Random.Range(1, totalDim - 1), 0, UnityEngine.Random.Range(1, totalDim - 1));
			}
			Vector3 cornerLocation;
			while (true) {
				// Picks a random size from roomSizeMin to roomSizeMax on each axis and a random
				// sign, and retries until the far corner lies inside allowedSize.
				cornerLocation = roomLocation + new Vector3((1 - UnityEngine.Random.Range(0, 2) * 2) * UnityEngine.Random.Range(roomSizeMin, roomSizeMax + 1), 0, (1 - UnityEngine.Random.Range(0, 2) * 2) * UnityEngine.Random.Range(roomSizeMin, roomSizeMax + 1));
				if (IsInBounds((int)cornerLocation.x, (int)cornerLocation.z)) {
					break;
				}
			}
			// A zero-size box at the anchor, grown to the corner, gives a room between the two
			// points whatever direction was picked.
			rooms[i] = new Bounds(roomLocation, Vector3.zero);
			rooms[i].Encapsulate(cornerLocation);
			ClearRoom(rooms[i]);
			float[] distances = new float[numRooms];
			for (int j = 0; j < numRooms; j++) {
				// -1 marks every distance from this room as not yet computed.
				distances[j] = -1;
			}
			roomDistances.Add(distances);
			AddToLoadingBar(5f / numRooms);
		}
		state = LevelCreatorState.LayFloor;
	}

	private void LayFloor() {
		Transform floorTransform  = Instantiate(floor, totalSize.center, Quaternion.identity) as Transform;
		// For example, side 60 gives a size of 59 + 1 = 60, so the scale is 6 in x and z and 1 in
		// y.
		floorTransform.localScale = ((totalSize.size + Vector3.one) / 10) + (Vector3.up);
		Material floorMaterial = floorTransform.GetComponent<Renderer>().material;
		int floorTier = GetFloorTier();
		if (floorTexturesByStage.Length > floorTier) {
			floorMaterial.mainTexture = floorTexturesByStage[floorTier];
		}
		if (floorColorsByStage.Length > floorTier) {
			floorMaterial.color = floorColorsByStage[floorTier];
		}
		// The texture repeats once every 4 cells; side 60 gives 15 repeats per axis.
		Vector3 s = (totalSize.size + Vector3.one) / 4;
		floorMaterial.mainTextureScale = new Vector2(s.x, s.z);
		AddToLoadingBar(2.5f);
		state = LevelCreatorState.ConnectRoomsFirstPass;
	}

	private void ConnectRoomsFirstPass() {
		tractors = new List<GameObject>();
		nations = new List<List<int>>();
		// Room 0 seeds the connected network; every other room is joined to it directly or through
		// its group.
		connectedRooms[0] = true;
		loadDistance(0, 0);
		for (int i = 1; i < numRooms; i++) {
			// If room i has a close room already in the network, it joins that room, and its whole
			// group, if it has one, becomes connected. Otherwise it links to a close room outside
			// its group and merges the groups. A room with no close rooms starts a group of its
			// own.
			if (!object.Equals(connectedRooms [i], true)) {
				int[] closeRooms = this.closeRooms(i);
				int[] connectedCloseRooms = binaryAnd (closeRooms, connectedRoomsArray ());
				int connectedRoomTarget;
				List<int> otherRooms = null;
				if (connectedCloseRooms.Length > 0) {
					connectedRoomTarget = connectedCloseRooms [UnityEngine.Random.Range(0, connectedCloseRooms.Length)];
					ConnectRooms (rooms [i], rooms [connectedRoomTarget]);
					if (connectedRooms [i] is int) {
						otherRooms = nations [(int)connectedRooms [i]];
						foreach (int otherRoom in otherRooms) {
							connectedRooms [otherRoom] = true;
						}
					} else {
						connectedRooms [i] = true;
					}
				} else if (closeRooms.Length > 0) {
					if (connectedRooms [i] is int) {
						int[] nationArray = nations [(int)connectedRooms [i]].ToArray ();
						connectedCloseRooms = binaryAndNot (closeRooms, nationArray);
						if (connectedCloseRooms.Length > 0) {
							connectedRoomTarget = connectedCloseRooms [UnityEngine.Random.Range (0, connectedCloseRooms.Length)];
							ConnectRooms (rooms [i], rooms [connectedRoomTarget]);
							if (connectedRooms [connectedRoomTarget] is int) {
								otherRooms = nations [(int)connectedRooms [connectedRoomTarget]];
								foreach (int otherRoom in otherRooms) {
									// Moves every room of the target's group into room i's group.
									AddRoomToNationNum (otherRoom, (int)connectedRooms [i]);
								}
							} else {
								AddRoomToNationNum (connectedRoomTarget, (int)connectedRooms [i]);
							}
						}
					} else {
						connectedRoomTarget = closeRooms [UnityEngine.Random.Range (0, closeRooms.Length)];
						ConnectRooms (rooms [i], rooms [connectedRoomTarget]);
						if (!(connectedRooms [connectedRoomTarget] is int)) {
							// The target gets a new group, and room i joins it next.
							connectedRooms [connectedRoomTarget] = nations.Count;
							nations.Add (new List<int> (new int[1] { connectedRoomTarget }));
						}
						AddRoomToNationNum (i, (int)connectedRooms [connectedRoomTarget]);
					}
				} else {
					connectedRooms [i] = nations.Count;
					nations.Add (new List<int> (new int[1] { i }));
				}
			}
			AddToLoadingBar (10f / numRooms);
		}
		state = LevelCreatorState.ConnectRoomsSecondPass;
	}

	private void ConnectRoomsSecondPass() {
		// Runs once per frame. Each run links the closest unconnected and connected pair and marks
		// the unconnected room's whole group as connected, until no group remains.
		int[] unconnectedRooms = unconnectedRoomsArray();
		if (unconnectedRooms.Length > 0) {
			int[] connectedRooms = connectedRoomsArray();
			float closestDistance = 0;
			int[] closestPair = null;
			int nationNumOfEndRoom = 0;
			foreach (int a in unconnectedRooms) {
				foreach (int c in connectedRooms) {
					// A closestDistance of 0 means no pair has been picked yet.
					if (closestDistance == 0 || roomDistances[a][c] < closestDistance) {
						closestDistance = roomDistances [a][c];
						closestPair = new int[2] { a, c };
						nationNumOfEndRoom = (int)this.connectedRooms [a];
					}
				}
			}
			ConnectRooms(rooms[closestPair[0]], rooms[closestPair[1]]);
			List<int> ourNation = nations[nationNumOfEndRoom];
			foreach (int roomNum in ourNation) {
				this.connectedRooms[roomNum] = true;
			}
			AddToLoadingBar (5f / nations.Count);
		} else {
			// The earlier shares add up to 17.5 (5 rooms + 2.5 floor + 10 first pass), so 22.5
			// also covers this pass's 5.
			UpdateLoadingBar(22.5f);
			state = LevelCreatorState.ConnectRoomsThirdPass;
		}
	}

	private void ConnectRoomsThirdPass() {
		// Adds 0 to numRooms/3 - 1 extra random links. With fewer than 6 rooms there are none.
		int extraTractors = UnityEngine.Random.Range(0, numRooms / 3);
		for (int i = 0; i < extraTractors; i++) {
			int randomRoom1 = UnityEngine.Random.Range(0, numRooms);
			// Picking from one fewer room and mapping a match to the last index always gives a
			// second room different from the first. For example, with 4 rooms, 2 and 2 become 2
			// and 3.
			int randomRoom2 = UnityEngine.Random.Range(0, numRooms - 1);
			if (randomRoom2 == randomRoom1) {
				randomRoom2 = numRooms - 1;
			}
			ConnectRooms(rooms[randomRoom1], rooms[randomRoom2]);
			AddToLoadingBar(5f / extraTractors);
		}
		state = LevelCreatorState.Tractors;
	}

	private void AddNoise() {
		int totalDim = levelMap.GetLength(0);
		if (noiseToAdd == 0) {
			// Noise runs totalDim to 10×totalDim steps, one cell per frame. The chosen value is
			// never 0, so it is picked only once.
			noiseToAdd = UnityEngine.Random.Range(totalDim, 10 * totalDim);
		}
		if (noiseAdded < noiseToAdd) {
			// Indices from 1 to totalDim-2 keep all eight neighbours inside the array.
			int i = UnityEngine.Random.Range(1, totalDim - 1);
			int j = UnityEngine.Random.Range(1, totalDim - 1);
			if (levelMap[i, j] == ObjectKeyNames.Blank) {
				//makeWall
				int numSides = 0;
				bool pastWall = false;
				bool wall = false;
				int b;
				int c;
				// Goes round the eight neighbours in 45° steps and counts changes between wall and
				// non-wall, stopping after the third. For example, walls only at 0°, 45° and 90°
				// give one change, so the cell becomes a wall.
				for (int d = 0; d < 360 && numSides <= 2; d += 45) {
					b = i + Mathf.RoundToInt(Mathf.Cos(d * Mathf.Deg2Rad));
					c = j + Mathf.RoundToInt(Mathf.Sin(d * Mathf.Deg2Rad));
					wall = levelMap[b, c] == ObjectKeyNames.Wall;
					if (d != 0 && wall != pastWall) {
						numSides++;
					}
					pastWall = wall;
				}
				if (numSides <= 2) {
					levelMap[i, j] = ObjectKeyNames.Wall;
				}
			} else if (levelMap[i, j] == ObjectKeyNames.Wall) {
				//makeEmpty
				levelMap[i, j] = ObjectKeyNames.Blank;
			}
			if (!IsInBounds(i, j)) {
				print ("NOISE OUT OF BOUNDS");
			}
			// A step counts even when the chosen cell was neither Blank nor Wall.
			noiseAdded++;
			AddToLoadingBar(15f / noiseToAdd);
		} else {
			state = LevelCreatorState.AddEnemies;
		}
	}

	private void AddEnemies() {
		// Enemies are only marked on the map here; BuildRow instantiates them.
		currentEnemies = new List<Transform>();
		int maxEnemies = MaxEnemies();
		for (int i = 0; i < maxEnemies; i++) {
			MapEnemy();
			AddToLoadingBar(2.5f / numRooms);
		}
		state = LevelCreatorState.AddItems;
	}

	private void AddItems() {
		int roomNum;
		Vector3 itemLoc;
		for (int i = 0; i < 10; i++) {
			roomNum = UnityEngine.Random.Range(0, numRooms);
			itemLoc = new Vector3(UnityEngine.Random.Range((int)rooms [roomNum].min.x, (int)rooms [roomNum].max.x + 1), 0,
			                      UnityEngine.Random.Range((int)rooms [roomNum].min.z, (int)rooms [roomNum].max.z + 1));
			// Marks 10 destructables and then 10 items in random room cells.
			levelMap [(int)itemLoc.x, (int)itemLoc.z] = ObjectKeyNames.Destructable;
			AddToLoadingBar (0.15f);
		}
		for (int i = 0; i < 10; i++) {
			roomNum = UnityEngine.Random.Range(0, numRooms);
			itemLoc = new Vector3(UnityEngine.Random.Range((int)rooms [roomNum].min.x, (int)rooms [roomNum].max.x + 1), 0,
			                      UnityEngine.Random.Range((int)rooms [roomNum].min.z, (int)rooms [roomNum].max.z + 1));
			levelMap [(int)itemLoc.x, (int)itemLoc.z] = ObjectKeyNames.Item;
			AddToLoadingBar (0.15f);
		}
		state = LevelCreatorState.CreateKeyItems;
	}

	private void CreateKeyItems() {
		int roomNum = UnityEngine.Random.Range(0, numRooms);
		Vector3 playerLoc = new Vector3(UnityEngine.Random.Range((int)rooms [roomNum].min.x, (int)rooms [roomNum].max.x + 1), 0,
		                                UnityEngine.Random.Range((int)rooms [roomNum].min.z, (int)rooms [roomNum].max.z + 1));
		// The player start is marked on the grid; BuildRow creates the player object from it.
		levelMap [(int)playerLoc.x, (int)playerLoc.z] = ObjectKeyNames.Player;
		AddToLoadingBar(1);
		int roomNum2;
		if (numRooms == 1) {
			roomNum2 = 0;
		} else if (numRooms == 2) {
			roomNum2 = 1 - roomNum;
		} else {
			// With 3 or more rooms, up to 50 other rooms are tried for one whose centre is at
			// least three times its own diagonal away from the player's room.
			int safety = 50;
			while (true) {
				roomNum2 = UnityEngine.Random.Range(0, numRooms - 1);
				if (roomNum2 == roomNum) {
					roomNum2 = numRooms - 1;
				}
				safety--;
				if (Vector3.Distance(rooms [roomNum2].center, rooms [roomNum].center) >= rooms [roomNum2].size.magnitude * 3 || safety <= 0) break;
			}
		}
		Vector3 exitLoc;
		// Retries until the exit cell differs from the player cell, which matters when both share
		// a room.
		while (true) {
			exitLoc = new Vector3(UnityEngine.Random.Range((int)rooms [roomNum2].min.x, (int)rooms [roomNum2].max.x + 1), 0,
			                      UnityEngine.Random.Range((int)rooms [roomNum2].min.z, (int)rooms [roomNum2].max.z + 1));
			if (exitLoc != playerLoc) break;
		}
		levelMap [(int)exitLoc.x, (int)exitLoc.z] = ObjectKeyNames.Exit;
		AddToLoadingBar(1);
		state = LevelCreatorState.Building;
	}

	private void MakeBorders() {

	}

	private void BuildRow() {
		// Once all rows are built, the bar is set to full.
		if (buildingRow >= levelMap.GetLength(0)) {
			UpdateLoadingBar(100);
			state = LevelCreatorState.ActivatePlayer;
		} else {
			int length = levelMap.GetLength(1);
			for (int i = 0; i < length; i++) {
				if (levelMap[buildingRow, i] == ObjectKeyNames.Enemy) {
					InstantiateEnemy(buildingRow, i);
				}
				// Objects on cells walled in on every side are deferred; PlayerSees or
				// ObjectAtMapPos creates them later.
				if (levelMap[buildingRow, i] > ObjectKeyNames.Blank && !IsInaccessible(buildingRow, i)) {
					//hold off until needed
					InstantiateAt(buildingRow, i);
				}
				if (darkness) {
					// Every cell, walls included, gets a darkness block, so the whole level starts
					// hidden.
					darknessBlocks[buildingRow, i] = Instantiate(darkness, new Vector3(buildingRow, 0, i), Quaternion.identity) as Transform;
				}
				// The player object created above moves into levelMovingObjects and its cell
				// becomes Blank. If its cell was deferred, player stays null and ActivatePlayer
				// looks it up by tag.
				if (levelMap[buildingRow, i] == ObjectKeyNames.Player) {
					player = levelMapObjects[buildingRow, i];
					levelMovingObjects[buildingRow, i] = player;
					levelMapObjects[buildingRow, i] = null;
					levelMap[buildingRow, i] = ObjectKeyNames.Blank;
				}
			}
			buildingRow++;
			AddToLoadingBar(50f / levelMap.GetLength(0));
		}
	}

	private void ActivatePlayer() {
		// Also covers dontGenerate, where BuildRow never ran.
		if (!player) {
			player = GameObject.FindGameObjectWithTag("Player").transform;
		}
		if (player) {
			player.gameObject.SetActive(true);
		}
		// The next frame hides the loading screen and restores the saved camera mask.
		state = LevelCreatorState.ClearLoadingScreen;
	}

}
