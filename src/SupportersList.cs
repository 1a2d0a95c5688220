/*
 * Builds credit strings from inspector groups: a comma-separated list of one group's names, or a
 * rich-text block of every group's heading and names.
 */
using UnityEngine;

public class SupportersList : MonoBehaviour
{
    public int SupportersID;

    [System.Serializable]
    public class CreditsGroup
    {
        public string GroupStringID;
        public string[] Names;
    }
    public CreditsGroup[] Credits;

    public string GetSupportersLite()
    {
        string Result = "";

        // Names [A, B, C] give "A, B, C": every name but the last gets a trailing comma, so the
        // group needs at least one name.
        for(int j = 0; j < Credits[SupportersID].Names.Length - 1; j++)
        {
            Result += Credits[SupportersID].Names[j] + ", ";
        }
        Result += Credits[SupportersID].Names[Credits[SupportersID].Names.Length - 1];

        return Result;
    }

    public string GetFullCredits()
    {
        string Result = "<br>";
        for (int i = 0; i < Credits.Length; i++)
        {
            // Each heading gets its own color tag, then the names switch to a second color.
            Result += "<br><br><color=#FFDA45>";
            Result += Localization.Instance.GetText(Credits[i].GroupStringID) + "<br><color=#FFFFFF>";

            for (int j = 0; j < Credits[i].Names.Length; j++)
            {
                Result += Credits[i].Names[j] + "<br>";
            }
        }
        return Result;
    }
}
