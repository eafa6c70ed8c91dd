using UnityEngine;

/// <summary>
/// Advances and holds all objects that are behind the level (decoration, sky).
/// </summary>
public class Sky : MonoBehaviour
{
	public struct CameraData
	{
		public Rect visibleAreaZoomedOut;
		public float orthographicSizeZoomedOut;
	}

	public Sprite[] backgroundSprites;
	public Sprite[] rainParticleSprites;
	private int type;
	private Level level;
	private RainParticle[] rain;

	/// <summary>
	/// Initializes this instance of the scene background.
	/// </summary>
	public void Init()
	{
		level = FindObjectOfType<Level>();
		type = ((Global.Data.levelNumber - 1) / 5) % 3;
		SpriteRenderer spriteRenderer = transform.Find("graphic").GetComponent<SpriteRenderer>();
		spriteRenderer.sprite = backgroundSprites[type];

		// init rain if background is rainy
		if (type == 1)
		{
			rain = new RainParticle[200];
			for (int i = 0; i < rain.Length; i++)
			{
				GameObject go = new GameObject("rain" + i);
				go.transform.parent = spriteRenderer.transform;
				go.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
				SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
				sr.sprite = rainParticleSprites[i % 4];
				sr.sortingLayerName = "Rain";
				RainParticle p = go.AddComponent<RainParticle>();
				p.Init();
				rain[i] = p;
			}
		}

		PlayAmbience();
		Advance();
	}

	/// <summary>
	/// Plays the background ambience. Sound based on background type.
	/// </summary>
	public void PlayAmbience()
	{
		// play ambience sound
		if (type == 1)
		{
			Global.Audio.PlayAmbience(Global.Audio.sfxAmbienceRain);
		}
		else if (type == 0)
		{
			Global.Audio.PlayAmbience(Global.Audio.sfxAmbienceNight);
		}
		else
		{
			Global.Audio.StopAmbience();
		}
	}

	/// <summary>
	/// Advances the scene visuals by one frame.
	/// </summary>
	public void Advance()
	{
		CameraData data = level.CameraTracking.GetSkyCameraData();
		Rect visibleArea = data.visibleAreaZoomedOut;
		float sourceSkyWidthOrthographicSizeIs5 = 6.311111f;
		float sourceScale = visibleArea.width / sourceSkyWidthOrthographicSizeIs5;

		// add camera zoom
		sourceScale = Mathf.Lerp(sourceScale, sourceScale * Camera.main.orthographicSize / (data.orthographicSizeZoomedOut), 0.4f);

		// create position and scale
		float x = 0f;
		float y = 0f;

		// horizontal tracking with parallax
		float levelCenter = level.TileSystem.Columns * 0.5f + level.TileSystem.FirstFilledColumn * 0.5f;
		float distanceFromCenter = Camera.main.transform.position.x - levelCenter;
		float parallaxAmount = 0.10f;
		x = distanceFromCenter * parallaxAmount + Camera.main.transform.position.x - sourceSkyWidthOrthographicSizeIs5 * sourceScale * 0.5f;

		// vertical counter-offset of 10% of the camera bottom
		y = (Camera.main.transform.position.y - Camera.main.orthographicSize) * -0.1f;

		// vertical tracking with the camera bottom
		y += Camera.main.transform.position.y - Camera.main.orthographicSize;

		// apply position and scale
		transform.position = new Vector3(x, y, 0f);
		transform.localScale = new Vector3(sourceScale, sourceScale, 1f);

		// advance rain particles
		if (rain != null)
		{
			for (int i = 0; i < rain.Length; i++)
			{
				rain[i].Advance();
			}
		}
	}
}
