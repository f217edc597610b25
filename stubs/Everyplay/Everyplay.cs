// Stand-in for the Everyplay SDK (gameplay video recording and sharing): nothing is recorded;
// each call only notes what was asked in the public static fields.
using System.Collections.Generic;

public static class Everyplay
{
	public static bool isRecording;
	public static int sharingModalShown;
	public static Dictionary<string, object> metadata = new Dictionary<string, object>();

	public static void SetMetadata(Dictionary<string, object> data)
	{
		if (data == null) return;
		foreach (KeyValuePair<string, object> pair in data)
		{
			metadata[pair.Key] = pair.Value;
		}
	}

	public static void StartRecording()
	{
		isRecording = true;
		UnityEngine.Debug.Log("[everyplay] recording started");
	}

	public static void StopRecording()
	{
		isRecording = false;
		UnityEngine.Debug.Log("[everyplay] recording stopped");
	}

	public static void ShowSharingModal()
	{
		sharingModalShown++;
		UnityEngine.Debug.Log("[everyplay] sharing modal shown");
	}
}
