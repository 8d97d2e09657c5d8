/*
 * Makes a destructible wall character that keeps the level map in step with where it stands. Its
 * last grid cell is held in oldLoc, and after a teleport the old cell is blanked and the new one
 * marked Wall. Start picks its textures, from the level creator when there is one or else at
 * random. KillMe turns it into rubble, clears its map cell and disables the script.
 */
using UnityEngine;

[System.Serializable]
public class scriptWall : scriptCharacter {

	public Texture2D[] textureList;
	public Texture2D[] rubbleTextureList;
	private scriptLevelCreate levelCreator;
	private Vector3 oldLoc;
	private Renderer myCube;
	private Renderer myRubble;

	public override void Start()
	{
		// The didInit guard skips this setup once initialization has already happened.
		if(!didInit)
		{
			base.Start();

			setName("Wall");

			GameObject generator = GameObject.Find("Stepper");
			if(generator)
				levelCreator = generator.GetComponent<scriptLevelCreate>();

			if(activeObject)
				activeObject.setTeleportCallback(new CallableAction(AfterTP));

			Transform cubey = transform.Find ("Cube");
			if(cubey)
				myCube = cubey.GetComponent<Renderer>();

			if(levelCreator && myCube)
				levelCreator.SetWallTextureForLevel(myCube.material);
			else if(myCube && textureList != null)
				myCube.material.mainTexture = textureList[Random.Range(0, textureList.Length)];

			cubey = transform.Find ("Rubble");
			if(cubey)
				myRubble = cubey.GetComponent<Renderer>();

			if(myRubble && rubbleTextureList != null)
			{
				myRubble.material.mainTexture = rubbleTextureList[Random.Range(0, rubbleTextureList.Length)];
				// The rubble takes the cube's material colour so both pieces match.
				myRubble.material.color = myCube.material.color;
			}

			oldLoc = transform.position;
		}
	}


	protected virtual void AfterTP()
	{
		if(enabled)
			ChangePosition(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z));
	}

	protected virtual void ChangePosition(int x, int y)
	{
		if(levelCreator && !levelCreator.dontGenerate)
		{
			// The previous cell is blanked before the new one is marked, so a wall that lands on
			// its own cell still ends up marked Wall. Map updates are skipped while dontGenerate
			// is set, but oldLoc is updated either way.
			levelCreator.SetAtMapPos(Mathf.RoundToInt(oldLoc.x), Mathf.RoundToInt(oldLoc.z), ObjectKeyNames.Blank, null);
			
			levelCreator.SetAtMapPos(x, y, ObjectKeyNames.Wall, transform);
		}
		oldLoc = new Vector3(x, 0, y);
	}

	public override void KillMe()
	{
		stepper.AddLog("<color=#ff5555ff>Wall has been destroyed.</color>");
		isDead = true;
		transform.tag = "Corpse";
		transform.gameObject.layer = 0;

		Transform aQuad = transform.Find("mmQuad");
		if(aQuad)
			Destroy(aQuad.gameObject);

		conditions.Clear();
		// Passing -1,-1 clears the wall's current map cell and stores an off-map location as
		// oldLoc.
		ChangePosition(-1, -1);

		if(activeObject)
			activeObject.Kill();

		if(dieSound)
			audioSrc.Play(dieSound);


		myRubble.gameObject.SetActive(true);

		Destroy(myCube.gameObject);

		if(levelCreator)
			levelCreator.PlayerLooks();

		// Disabling the script stops AfterTP from touching the map after death.
		enabled = false;
	}
}
