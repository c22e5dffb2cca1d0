using UnityEngine;

public class EndScreenMusicPlayer : MonoBehaviour
{
    [SerializeField] private AudioClip endMusic; // The end music clip
    [SerializeField] private AudioSource audioSource; // The audio source component
    bool played = false; // Flag to check if the music has been played

    /// <summary>
    /// Update only runs while the object is active, so the music switches on the first frame the
    /// screen appears, and only once.
    /// </summary>
    void Update()
    {
        // Check if the game object is active
        if (this.gameObject.activeSelf && !played)
        {
            // Play the end music
            played = true; // Set the flag to true to prevent multiple plays
            audioSource.Stop();
            audioSource.clip = endMusic;
            audioSource.Play();
        }
    }
}
