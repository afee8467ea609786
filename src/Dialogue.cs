/// <summary>
/// Sentences shown one after the other; with stayOnScreen the last one stays until a script
/// releases it.
/// </summary>
[System.Serializable]
public class Dialogue
{
    public string[] sentences;
    public bool stayOnScreen;
}
