/*
 * Checks the Utilities helpers in two tests. The first uses a fresh folder for random names and
 * ids, the data folder and the file helpers, then checks the port finder. The second starts a
 * local game and checks the radius search, the pointer raycast and local colouring on the
 * construction yard. The file steps depend on their order.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class UtilitiesTests
{
    [Fact]
    public void MakesNamesAndHandlesFilesFoldersAndPorts()
    {
        Game.NewFolder();
        string name = Utilities.GenerateRandomString(16);
        Assert.Matches("^[A-Za-z0-9]{16}$", name);
        // Two draws of 16 characters must differ, so a generator that returns a fixed string fails
        // here.
        Assert.NotEqual(name, Utilities.GenerateRandomString(16));
        Assert.InRange(Utilities.CreateGuid(), 0, 999999999);

        string folder = Utilities.GetDataDirectory("/Files");
        Assert.Equal(Game.Data("Files"), folder);
        Assert.True(Directory.Exists(folder));
        Assert.False(Utilities.CheckIfFileExists(folder, "a.xml"));
        File.WriteAllText(Path.Combine(folder, "a.xml"), "");
        Assert.True(Utilities.CheckIfFileExists(folder, "a.xml"));
        // When the third argument is true, the call still reports the file as present but also
        // removes it, as the next assertion shows.
        Assert.True(Utilities.CheckIfFileExists(folder, "a.xml", true));
        Assert.False(File.Exists(Path.Combine(folder, "a.xml")));
        Assert.True(Utilities.DeleteDirectory(folder));
        Assert.False(Directory.Exists(folder));
        // Deleting a folder that is already gone returns false instead of throwing.
        Assert.False(Utilities.DeleteDirectory(folder));

        // A port that is free, and once it is taken, another.
        int port = Utilities.NextAvaliablePort();
        using (new UdpClient(port))
            Assert.NotEqual(port, Utilities.NextAvaliablePort());
    }

    [Fact]
    public void FindsObjectsAroundAPointAndTheUiUnderThePointerAndColoursLocally()
    {
        Game.Play("click \"Local Game Button\"\nwait 3\npoint \"Allies Barracks Timer\"");
        var yard = Object.FindObjectOfType<AlliesConstructionYard>().gameObject;
        // The mask 1 << yard.layer limits the search to the yard's layer, so within 5 units of its
        // own position only the yard is found.
        Assert.Equal(new[] { yard }, Utilities.GetGameObjectsInRadius(yard.transform.position, 5, 1 << yard.layer));
        Assert.Empty(Utilities.GetGameObjectsInRadius(Vector3.zero, 5, 1 << yard.layer));

        Assert.Equal(new[] { "Allies Barracks Timer", "Allies Barracks Image" }, Utilities.RaycastMouse().Select(g => g.name));

        yard.SetColorLocal(Pointers.red);
        Assert.Equal((Color)Pointers.red, yard.GetComponentInChildren<SkinnedMeshRenderer>().material.values["_Color"]);
    }
}
