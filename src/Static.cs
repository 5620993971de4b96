/*
 * Keeps one persistent holder of scene-wide managers and runs scene changes behind a cloud
 * transition. Awake sets up item data, the player profile, layers, pathfinding, GUI and pools
 * once; a later copy destroys itself. LoadScene closes the clouds and loads the scene when the
 * animation ends. After the load, the stored parameters go to the scene manager and the clouds
 * reopen. InitNav sizes the grid graph to the colliders in its height mask and rescans it.
 */
using System;
using System.Linq;
using UnityEngine;

public class Static : MonoBehaviour 
{
	public static Static instance;
	
	public GameCamera MainCamera;
	public Player Player;
	public GlobalMapManager story;
	public Serializer serializer;
	public AstarPath Pathfinding;
	public UnitManager uManager;
	public SceneManager sManager;
	public SceneScenario sScenario;
	public GradeList gradeList;
	
	private SceneParam onLoadParam;
	
	[SerializeField] private GameObject guiPrefab;
	[SerializeField] private GameObject poolsPrefab;
	private GameObject guiInstance;
	private GameObject poolsInstance;

	#region Unity events

	private void Awake()
	{
		if(instance != null)
		{
			// A second copy removes its whole GameObject at once, so the first one stays the
			// instance.
			DestroyImmediate(gameObject);
		}
		else
		{
			instance=this;
			DontDestroyOnLoad(this);
			InitGameDB();
			InitPlayerDB();
			
			LayersManager.Init();
			Pathfinding.enabled=true; // sometimes it needs Static to be started first
			SpawnGUI();
			SpawnPool();
		}
		
	}
	
	private void InitGameDB() { Item.Load(); }
	
	private void InitPlayerDB() { Resources.Load<PlayerProfile>(Player.defaultProfile).Apply(); }
	
	void Start()
	{
		// Runs the load handling for the first scene, since the level-loaded message does not fire
		// for it.
		OnLevelWasLoaded();
	}
	
	#endregion
	
	private void SpawnGUI() {
		if(guiPrefab == null || guiInstance != null)
			return;
	
		guiInstance = Instantiate(guiPrefab, new Vector3(0,100,0), Quaternion.identity) as GameObject;
		guiInstance.transform.parent = transform;
		guiInstance.name = "GUI";
	}
	
	private void SpawnPool()
	{
		if(poolsPrefab == null || poolsInstance != null)
			return;
	
		poolsInstance = Instantiate(poolsPrefab) as GameObject;
		poolsInstance.transform.parent = transform;
		poolsInstance.name = "Pools";
	}
	
	public void LoadScene(SceneParam param){
		onLoadParam = param;
	
		// AfterCloseAnim unsubscribes itself, so each LoadScene reacts to a single animation end.
		CloudsTransition.OnAnimEnd += AfterCloseAnim;
		CloudsTransition.AnimClose(param.firstTransitionZoomIn);
	}
	
	private void AfterCloseAnim(){
		CloudsTransition.OnAnimEnd -= AfterCloseAnim;
		// An empty scene name goes back to the last recorded Explore scene.
		if(string.IsNullOrEmpty(onLoadParam.sceneName))
		{
			Application.LoadLevel(Player.lastExploreScene);
			return;
		}
		
		Application.LoadLevel(onLoadParam.sceneName);
	}
	
	private void OnLevelWasLoaded()
	{
		MainCamera.Focus(Vector3.zero);
		if(Application.loadedLevelName.Contains("Explore")){
			Player.lastExploreScene = Application.loadedLevelName;
		}
		
		if(sManager != null && onLoadParam != null)
		{
			sManager.SetParam(onLoadParam);
			CloudsTransition.AnimOpen(onLoadParam.secondTransitionZoomIn);
		}	
	}
	
	//This now sets floorsize and such automatically
	public void InitNav(int width=-1, int depth=-1)
	{
		Pathfinding.GridGraph gg = (Pathfinding.GridGraph) Pathfinding.astarData.graphs[0];
		Bounds bounds = new Bounds();
		bool empty = true;
		Collider[] all = (Collider[]) FindObjectsOfType(typeof(Collider));
		for(int i=0; i<all.Length; i++){
			if(LayersManager.IsInLayerMask(all[i].gameObject, gg.collision.heightMask)){
				// The first collider starts the bounds, so the origin is not taken in.
				if(empty) bounds = all[i].bounds;
				else bounds.Encapsulate(all[i].bounds);
				empty = false;
			}
		}
		//Will be used for camera constraints
		if(width >= 0){
			gg.Width = width;
		}else{
			// Without a given size, 32 nodes are added to the measured extent, so 40 units at node
			// size 1 give 72. With no matching colliders the bounds stay empty at the origin and
			// the grid is 32 by 32.
			gg.Width = (int)(bounds.size.x/gg.nodeSize) + 32;
		}
		if(depth >= 0){
			gg.Depth = depth;
		}else{
			gg.Depth = (int)(bounds.size.z/gg.nodeSize) + 32;
		}
		gg.center = bounds.center;
		
		GameCamera.RefreshCameraConstraints(bounds.center, gg.Width*.25f, gg.Depth*.25f);
		
		// The new size is applied before Scan so that the rebuilt graph uses it.
		gg.UpdateSizeFromWidthDepth();
		Pathfinding.Scan();
		Pathfinding.FlushGraphUpdates();
	}
}
