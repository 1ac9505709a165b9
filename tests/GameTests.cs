/*
 * These tests play the game end to end through Host. Each saves a level number and first-play flag
 * with Common, launches, sends commands ("down r c", "move r c", "up", "click Name", "wait
 * seconds"), then checks the board text, scene objects, saved ints and console lines. Expected
 * boards and drag paths come from levels.txt, where each line is "blocks|solution" and cells are
 * "row-col" joined by commas. One test runs the built program as a separate process to see the
 * saved level after a restart.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

/// <summary>
/// Plays the game as the host example does: the scene built and loaded, touches and button presses
/// passed in, frames run. Console lines (sounds, ads, logs) are caught per test.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with an empty writer and its
    /// console checks see only its own lines.
    /// </summary>
    private StringWriter output = new StringWriter();

    public GameTests()
    {
        // Lines the game and the ad code print (sounds, banners, videos, logs) land in this
        // writer, which the Contains, EndsWith and LastBanner checks read.
        Console.SetOut( output );
    }

    private static string[] Lines()
    {
        // Line index is the zero-based level number, so the line at index 41 is the level shown as
        // "42/100".
        return File.ReadAllLines( Path.Combine( AppContext.BaseDirectory, "levels.txt" ) );
    }

    private static int[][] Cells( string part )
    {
        // For example, "1-0,0-0,0-1" becomes [[1,0],[0,0],[0,1]]; a malformed number makes
        // int.Parse throw.
        return part.Split( ',' ).Select( p => p.Split( '-' ).Select( int.Parse ).ToArray() ).ToArray();
    }

    private static int[][] Solution( int level )
    {
        // The part after '|' is the solution in walking order, so its first cell is the start.
        return Cells( Lines()[ level ].Split( '|' )[ 1 ] );
    }

    /// <summary>
    /// The board as the host shows it: blocks, and cell(k) on the solution's k-th cell.
    /// </summary>
    private static string Expected( int level, Func<int, string> cell )
    {
        string[] parts = Lines()[ level ].Split( '|' );
        int[][] blocks = Cells( parts[ 0 ] );
        int[][] path = Cells( parts[ 1 ] );
        // Size is the largest row and column over both lists plus one: a largest row of 4 and
        // column of 3 give a 5 by 4 grid. Every cell must be a block or on the solution, as the
        // level-file test checks, because an unfilled cell is null at PadLeft.
        string[ , ] grid = new string[ blocks.Concat( path ).Max( c => c[ 0 ] ) + 1, blocks.Concat( path ).Max( c => c[ 1 ] ) + 1 ];
        foreach( int[] b in blocks )
        {
            grid[ b[ 0 ], b[ 1 ] ] = "#";
        }
        for( int k = 0; k < path.Length; k++ )
        {
            // Solution cells are written after blocks, so a cell in both lists shows the solution
            // label.
            grid[ path[ k ][ 0 ], path[ k ][ 1 ] ] = cell( k );
        }
        StringBuilder sb = new StringBuilder();
        for( int i = 0; i < grid.GetLength( 0 ); i++ )
        {
            for( int j = 0; j < grid.GetLength( 1 ); j++ )
            {
                // Right-aligning in three characters keeps columns lined up for one- and two-digit
                // labels, e.g. "  #" and " 12".
                sb.Append( grid[ i, j ].PadLeft( 3 ) );
            }
            sb.AppendLine();
        }
        return sb.ToString();
    }

    private static void Start( int level, int firstPlay = 1 )
    {
        // Both values are saved before Launch, which reads them. The default firstPlay of 1 keeps
        // the guide closed in most tests.
        Common.SetInt( Common.CURR_LEVEL, level );
        Common.SetInt( Common.KEY_FIRST_PLAY, firstPlay );
        Host.Launch();
    }

    private static void Do( params string[] commands )
    {
        foreach( string command in commands )
        {
            Host.Do( command );
        }
    }

    /// <summary>
    /// Presses the solution's cell from, then drags over its cells before to.
    /// </summary>
    private static void Drag( int[][] path, int from, int to )
    {
        Host.Do( "down " + path[ from ][ 0 ] + " " + path[ from ][ 1 ] );
        // The loop stops before to, so Drag(path, 0, half) covers cells 0 to half-1, which is half
        // cells. A later Drag from half-1 presses the line's last cell to carry on from it.
        for( int k = from + 1; k < to; k++ )
        {
            Host.Do( "move " + path[ k ][ 0 ] + " " + path[ k ][ 1 ] );
        }
    }

    private static int Covered()
    {
        // Counts '*' characters in the board text, one per covered cell.
        return Host.Board().Count( c => c == '*' );
    }

    private static int Segments()
    {
        Transform group = GameScene.Inst.lrGroup.transform;
        // Counts line renderers with exactly two points, one for each joined pair of covered
        // cells.
        return Enumerable.Range( 0, group.childCount ).Count( k => group.GetChild( k ).GetComponent<LineRenderer>().positionCount == 2 );
    }

    private string LastBanner()
    {
        return output.ToString().Split( '\n' ).Last( l => l.StartsWith( "banner" ) );
    }

    [Fact]
    public void StartLaysOutTheSavedLevel_GuideOnFirstLaunch_BannerLater()
    {
        // With firstPlay 0 the guide opens and no banner is shown; the asserts below also check
        // that the flag is saved as 1.
        Start( 41, firstPlay: 0 );
        Assert.Equal( "42/100", GameScene.Inst.txtLevel.text );
        Assert.Equal( Expected( 41, k => k == 0 ? "S" : "." ), Host.Board() );
        Assert.True( GameScene.Inst.canvasGuide.activeSelf );
        Assert.DoesNotContain( "banner shown", output.ToString() );
        Assert.Equal( 1, Common.GetInt( Common.KEY_FIRST_PLAY ) );

        // A second launch now reads the flag as 1, so the guide stays closed and the banner is
        // shown.
        Host.Launch();
        Assert.False( GameScene.Inst.canvasGuide.activeSelf );
        Assert.Equal( "banner shown", LastBanner() );
    }

    [Fact]
    public void DrawReleaseResumeAndFinish()
    {
        Start( 10 );
        int[][] path = Solution( 10 );
        // For a 9-cell solution, half is 4: four cells covered and three segments drawn.
        int half = path.Length / 2;
        Drag( path, 0, half );
        Do( "up" );
        Assert.Equal( half, Covered() );
        Assert.Equal( half - 1, Segments() );
        Assert.Contains( "sound: touch", output.ToString() );
        Assert.Contains( "Need to try again.", output.ToString() );

        Drag( path, half - 1, path.Length );
        Do( "up" );
        Assert.Equal( path.Length, Covered() );
        Assert.Contains( "Passed.", output.ToString() );
        Assert.Contains( "sound: found", output.ToString() );
        // The success screen appears between 1.8 and 2.0 seconds after the line is finished, and
        // by then the saved level has moved on from 10 to 11.
        Do( "wait 1.8" );
        Assert.False( GameScene.Inst.canvasSuccess.activeSelf );
        Do( "wait 0.2" );
        Assert.True( GameScene.Inst.canvasSuccess.activeSelf );
        Assert.Equal( 11, Common.GetInt( Common.CURR_LEVEL ) );
        Assert.Equal( "banner hidden", LastBanner() );
    }

    [Fact]
    public void ReplayWipesTheLine()
    {
        Start( 10 );
        int[][] path = Solution( 10 );
        Drag( path, 0, 3 );
        Do( "up", "click BtnReplayClick" );
        Assert.Equal( Expected( 10, k => k == 0 ? "S" : "." ), Host.Board() );
        Assert.Equal( 0, Segments() );

        Drag( path, 0, 2 );
        Assert.Equal( 2, Covered() );
    }

    [Fact]
    public void NextLoadsTheSavedLevel_ReplayFinishedStepsBack()
    {
        Start( 5 );
        // Next loads the saved level, not the one in play: saving 6 shows "7/100".
        Common.SetInt( Common.CURR_LEVEL, 6 );
        Do( "click BtnNextClick" );
        Assert.Equal( "7/100", GameScene.Inst.txtLevel.text );

        // Replay on the success screen steps the saved level back by one, from 6 to 5, and loads
        // it.
        Do( "click BtnReplaySSClick" );
        Assert.Equal( 5, Common.GetInt( Common.CURR_LEVEL ) );
        Assert.Equal( "6/100", GameScene.Inst.txtLevel.text );
    }

    [Fact]
    public void HintScreenOpensAndCloses()
    {
        Start( 3 );
        Do( "click BtnHintClick" );
        Assert.True( GameScene.Inst.canvasHint.activeSelf );
        Assert.Equal( "banner hidden", LastBanner() );
        Assert.Contains( "interstitial shown: YOUR_ADMOB_EXTRA_INTERSTITIAL_UNIT_ID", output.ToString() );

        Do( "click BtnCloseClick" );
        Assert.False( GameScene.Inst.canvasHint.activeSelf );
        Assert.Equal( "banner shown", LastBanner() );
    }

    [Fact]
    public void RewardedHintNumbersTheSolution_UnityAdsWhenEven_AdMobWhenOdd()
    {
        // The count picks the ad network; the asserts show it rising by two per rewarded hint,
        // from 0 to 2 here and from 1 to 3 below.
        Common.SetInt( Common.KEY_REWARD_COUNT, 0 );
        Start( 20 );
        Do( "click BtnHintClick", "click BtnReward" );
        Assert.Contains( "video shown (Unity Ads, rewardedVideo)", output.ToString() );
        Assert.Equal( Expected( 20, k => k == 0 ? "S" : k.ToString() ), Host.Board() );
        Assert.False( GameScene.Inst.canvasHint.activeSelf );
        Assert.Equal( "banner shown", LastBanner() );
        Assert.Equal( 2, Common.GetInt( Common.KEY_REWARD_COUNT ) );

        // With no network the next video, loaded when this one closes, fails; a later odd call loads
        // one again, for the call after it.
        Common.SetInt( Common.KEY_REWARD_COUNT, 1 );
        Host.Launch();
        GoogleMobileAds.Api.RewardBasedVideoAd.offline = true;
        Do( "click BtnHintClick", "click BtnReward" );
        GoogleMobileAds.Api.RewardBasedVideoAd.offline = false;
        Assert.Contains( "rewarded video shown (AdMob)", output.ToString() );
        Assert.Equal( Expected( 20, k => k == 0 ? "S" : k.ToString() ), Host.Board() );
        Assert.Equal( 3, Common.GetInt( Common.KEY_REWARD_COUNT ) );
        Do( "click BtnHintClick", "click BtnReward" );
        Common.SetInt( Common.KEY_REWARD_COUNT, 3 );
        Do( "click BtnReward" );
        // Splitting yields one more piece than there are matches. Two AdMob videos means the first
        // odd press and the press after the reset showed one, and the press in between did not.
        Assert.Equal( 2, output.ToString().Split( "rewarded video shown (AdMob)" ).Length - 1 );
    }

    [Fact]
    public void GuideOpensAndCloses()
    {
        Start( 3 );
        Do( "click BtnHelpClick" );
        Assert.True( GameScene.Inst.canvasGuide.activeSelf );
        Assert.Equal( "banner hidden", LastBanner() );

        Do( "click BtnGotIt" );
        Assert.False( GameScene.Inst.canvasGuide.activeSelf );
        Assert.Equal( "banner shown", LastBanner() );
    }

    [Fact]
    public void RateOpensTheStore()
    {
        Start( 3 );
        Do( "click BtnRateClick" );
        Assert.Contains( "open url: " + Common.androidUrl, output.ToString() );
    }

    [Fact]
    public void BackPlaysTheClickSound()
    {
        Start( 3 );
        Do( "click BtnBackClick" );
        Assert.EndsWith( "sound: click" + Environment.NewLine, output.ToString() );
    }

    [Fact]
    public void SavedProgressSurvivesARestart()
    {
        Common.SetInt( Common.CURR_LEVEL, 57 );
        Common.SetInt( Common.KEY_FIRST_PLAY, 1 );
        // Starts the built program as its own process. Closing its input after "show" lets it
        // reach end of input, and reading all output before WaitForExit keeps a full pipe from
        // blocking it. Saved level 57 shows as 58.
        ProcessStartInfo info = new ProcessStartInfo( "dotnet", Path.Combine( AppContext.BaseDirectory, "Example.dll" ) ) { RedirectStandardInput = true, RedirectStandardOutput = true };
        using( Process program = Process.Start( info ) )
        {
            program.StandardInput.WriteLine( "show" );
            program.StandardInput.Close();
            string shown = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            Assert.Contains( "level 58/100, open:" + Environment.NewLine, shown );
        }
    }

    [Fact]
    public void DragRefusesBlockVisitedFarAndDiagonalCells_AndStartsOnlyOnTheStart()
    {
        // Level 2: the start 1-0 has the block 2-0 below it; its solution goes 1-0, 0-0, 0-1, ...
        Start( 1 );
        // Pressing a cell other than the start covers nothing.
        Do( "down 0 1", "up" );
        Assert.Equal( 0, Covered() );

        // A move onto the block 2-0, to the far cell 1-2 and to the diagonal 0-1 is each refused,
        // so only the start stays covered.
        Do( "down 1 0", "move 2 0", "move 1 2", "move 0 1" );
        Assert.Equal( 1, Covered() );
        // 0-0 is next to the line's end and is taken. 1-0 is already on the line and is refused,
        // so the count stays 2.
        Do( "move 0 0", "move 1 0" );
        Assert.Equal( 2, Covered() );
    }

    [Fact]
    public void SavedLevelWrapsBothWays()
    {
        // 99 is the last level index. Finishing it saves 0, and the success-screen replay from 0
        // goes back to 99.
        Start( 99 );
        int[][] path = Solution( 99 );
        Drag( path, 0, path.Length );
        Do( "up", "wait 2" );
        Assert.Equal( 0, Common.GetInt( Common.CURR_LEVEL ) );

        Do( "click BtnReplaySSClick" );
        Assert.Equal( 99, Common.GetInt( Common.CURR_LEVEL ) );
        Assert.Equal( "100/100", GameScene.Inst.txtLevel.text );
    }

    [Fact]
    public void EveryLineOfTheLevelFileIsPlayable()
    {
        string[] lines = Lines();
        // The file must hold one line for each level.
        Assert.Equal( Common.MAX_LEVEL, lines.Length );
        foreach( string line in lines )
        {
            string[] parts = line.Split( '|' );
            int[][] blocks = Cells( parts[ 0 ] );
            int[][] path = Cells( parts[ 1 ] );
            int rows = blocks.Concat( path ).Max( c => c[ 0 ] ) + 1;
            int cols = blocks.Concat( path ).Max( c => c[ 1 ] ) + 1;
            Assert.NotEmpty( blocks );
            for( int k = 1; k < path.Length; k++ )
            {
                // Consecutive solution cells must be exactly one step apart, up, down, left or
                // right.
                Assert.Equal( 1, Math.Abs( path[ k ][ 0 ] - path[ k - 1 ][ 0 ] ) + Math.Abs( path[ k ][ 1 ] - path[ k - 1 ][ 1 ] ) );
            }
            // Every cell of the board once: a block or on the solution.
            Assert.Equal( rows * cols, blocks.Length + path.Length );
            // row*cols+col gives each cell its own number, e.g. 2-1 on 4 columns is 9. Equal
            // counts mean no cell is listed twice.
            Assert.Equal( rows * cols, blocks.Concat( path ).Select( c => c[ 0 ] * cols + c[ 1 ] ).Distinct().Count() );
        }
    }
}
