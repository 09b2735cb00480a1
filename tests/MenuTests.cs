using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    static Player Slot(int i)
    {
        return MenuMain.I.ListPlayers[i];
    }

    [Fact]
    public void Join_TakesFirstFreeSlotAndTeam()
    {
        var game = Play.Start();
        game.Play("20 p2 UIStart");

        Assert.False(MenuMain.I.GameTitle.gameObject.activeSelf);
        Assert.True(MenuMain.I.OfflineStatusItems.activeSelf);
        Assert.Equal(2, Slot(0).rewiredIndex);
        Assert.True(Slot(0).Active);
        Assert.Same(MenuMain.I.ListTeams[0], Slot(0).Team);
        var slot = MenuLocal.I.PlayerSlots[0];
        Assert.Equal(Slot(0).Team.Driver + "\n" + Slot(0).Team.Name, slot.DriverTeamNames.text);
        Assert.Same(Slot(0).Team.car.GetComponent<MeshFilter>().sharedMesh, slot.DisplayCar.GetComponent<MeshFilter>().sharedMesh);
        Assert.True(slot.Arrows.gameObject.activeSelf);
    }
}
