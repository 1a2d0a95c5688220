using System.Linq;
using UnityEngine;
using Xunit;

public class SaveSlotsTests : GameTest
{
    [Fact]
    public void CustomFlagsOutliveTheObjectsInPlayerPrefs()
    {
        Main main = Boot(2);
        SaveManager save = main.GetComponent<SaveManager>();
        save.ActualSaveSlot = 0;
        save.SetCustomFlag("door", true, 7);
        save.Save(true);

        Host.Reset();
        PlayerPrefs.Reload();
        SaveManager fresh = Boot(2).GetComponent<SaveManager>();

        Assert.NotSame(save, fresh);
        Assert.True(fresh.GetCustomFlagBool("door"));
        Assert.Equal(7, fresh.GetCustomFlagInt("door"));
        Assert.Equal(-1, fresh.GetCustomFlagInt("unknown"));
        Assert.Empty(Host.Exceptions);
    }
}
