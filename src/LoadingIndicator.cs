/*
 * Shows one loading spinner (StaticShit.loadingIndicator) in the middle of the HUD while something
 * loads. Several starts still make one spinner; a level load removes it with the scene.
 */
using UnityEngine;

public static class LoadingIndicator
{
	const float depth = 10f;

	static GameObject indicator;

	public static void StartIndication()
	{
		if (indicator != null)
		{
			indicator.SetActive(true);
			return;
		}
		if (StaticShit.loadingIndicator == null)
		{
			Debug.LogWarning("No loading indicator prefab (StaticShit not awake?)");
			return;
		}
		indicator = (GameObject)Object.Instantiate(StaticShit.loadingIndicator);
		if (GUIController.me && GUIController.me.orthoCam)
		{
			Camera cam = GUIController.me.orthoCam;
			indicator.transform.position = cam.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, depth));
			indicator.transform.rotation = cam.transform.rotation;
			Utility.SetLayerRecursively(indicator, LayerNames.ORTHO_HUD_LAYER_NUM);
		}
	}

	public static void StopIndication()
	{
		if (indicator != null)
			indicator.SetActive(false);
	}
}
