using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the frame time and the frame rate (smoothed) while debugging.
/// </summary>
public class FPSDisplay : MonoBehaviour
{
    public Text text;

    private float smoothDeltaTime;

    void Update()
    {
        // Moves 10% toward each frame time: 16 ms followed by a 26 ms frame gives 17 ms.
        smoothDeltaTime += (Time.deltaTime - smoothDeltaTime) * 0.1f;

        // Avoids dividing by zero before the first frame time arrives.
        if (smoothDeltaTime <= 0)
        {
            return;
        }

        float msec = smoothDeltaTime * 1000.0f;
        float fps = 1.0f / smoothDeltaTime;
        text.text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
    }
}
