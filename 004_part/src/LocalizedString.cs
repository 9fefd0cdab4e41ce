// A piece of shown text, known by its tag in Localization's string table
[System.Serializable]
public class LocalizedString
{
    public string tag;
}
