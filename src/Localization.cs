/*
 * Loads a tab-separated table into a grid indexed as [column, row] and looks up texts by id.
 * Column 0 holds the ids, column 1 the fallback text, and column LanguageID+1 the chosen language.
 * The instance survives scene loads and is reachable through Instance.
 */
using UnityEngine;

public class Localization : MonoBehaviour
{
    public TextAsset csvFile;
    public static Localization Instance { get; set; }

    public int LanguagesCount;


    private string[,] grid;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        Instance = this;
        grid = getCSVGrid(csvFile.text);
        // The language count is fixed at 9 rather than taken from the table.
        LanguagesCount = 9;
    }

    public static string[,] getCSVGrid(string csvText)
    {
        // Only newlines split rows; a trailing "\r" is trimmed from each cell below.
        string[] lines = csvText.Split("\n"[0]);
        int width = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            string[] row = lines[i].Split('\t');
            width = Mathf.Max(width, row.Length);
        }

        // The extra row and column leave some cells null, as are the cells a short row lacks.
        string[,] grid = new string[width + 1, lines.Length + 1];

        for (int y = 0; y < lines.Length; y++)
        {
            string[] row = lines[y].Split('\t');
            for (int x = 0; x < row.Length; x++)
            {
                grid[x, y] = row[x].TrimEnd('\r');
            }
        }

        return grid;
    }

    public string GetText(string id)
    {
        string desired = "";
        // This scans the rows in order and uses the first matching id. An unknown id returns "".
        // With LanguageID 2, column 3 is read, and an empty or missing cell falls back to column
        // 1.
        for (int i = 0; i < grid.GetLength(1); i++)
        {
            if (grid[0, i] == id)
            {

                desired = grid[Main.Get().SettingsInstance.LanguageID + 1, i];

                if (string.IsNullOrEmpty(desired))
                {
                    desired = grid[1, i];
                }

                break;
            }
        }
        return desired;
    }
}
