using UnityEngine;
using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
public class Smoke
{
    [Fact]
    public void Desktop()
    {
        Host.Reset();
        Assert.Equal(1920, WinUtils.DesktopSize().x);
        Assert.Equal(new Vector2Int(320, 180).ToString(), WinUtils.GameViewPosition().ToString());
    }
}
