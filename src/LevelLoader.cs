using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoader : MonoBehaviour
{
    public void LoadLevelByName(string name)
    {
        SceneManager.LoadScene(name);
    }
}
