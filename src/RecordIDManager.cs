using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps one instance across scene loads; duplicates created by revisiting a scene destroy
/// themselves.
/// </summary>
public class RecordIDManager : MonoBehaviour
{
    public string GLOBAL_RECORD_ID = string.Empty; // Public so you can view it if needed

    public static RecordIDManager Instance { get; private set; }

    private void Awake()
    {
        // Singleton pattern to ensure only one instance persists across scenes
        if (Instance == null)
        {
            Instance = this;
            // Only the first instance survives scene changes, so its field keeps its value.
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}
