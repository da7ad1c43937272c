/*
 * Types into copy 1's Kills to win field and checks the menu's objective. A number such as 5 is
 * kept, while 0 and non-numbers both give ten, and a non-number also empties the field to {}.
 */
using Xunit;

public class MenuTests
{
    [Fact]
    public void ZeroKillsToWinBecomesTen()
    {
        Play play = new Play();
        play.Run("1 type Kills to win=0", "step 2");
        Assert.Contains("{10}", play.Screen("1"));
        Assert.Equal(10, play.Script<Menu>("1", "code").objective);
    }

    [Fact]
    public void NonNumberKillsToWinEmptiesTheFieldAndMeansTen()
    {
        Play play = new Play();
        play.Run("1 type Kills to win=5", "step 2");
        Assert.Equal(5, play.Script<Menu>("1", "code").objective);
        play.Run("1 type Kills to win=abc", "step 2");
        Assert.Contains("{}", play.Screen("1"));
        Assert.Equal(10, play.Script<Menu>("1", "code").objective);
    }
}
