using UnityEngine;
using TMPro;

public class FPS : MonoBehaviour
{
    public TextMeshProUGUI fpsText; // Assign your UI Text here
    private float deltaTime = 0.0f;

    // Update is called once per frame
    void Update()
    {

        // Calculate FPS
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        float fps = 1.0f / deltaTime;

        // Update UI text
        if (fpsText != null)
        {
            // Rounds up, so 59.2 shows as 60.
            fpsText.text = "FPS: " + Mathf.Ceil(fps).ToString();
        }
    }
}
