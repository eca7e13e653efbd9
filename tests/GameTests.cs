/*
 * Launches the game in the example's scene and drives it with the same command lines a user would
 * type, then checks the printed lines, the scene's objects, the engine's static values and the
 * saved settings. LaneTest gives each test a new Lane, its own settings file and a captured
 * console; JobTests covers menus, controls and the flow of a game, and RuleTests covers scoring.
 * Every lane.Do that is accepted runs three seconds of frames, so the asserts that follow see the
 * game after its animations and delayed calls have finished.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's clock, input and settings are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test launches the game in the example's scene, with settings of its own and the console caught.
/// </summary>
public abstract class LaneTest : IDisposable
{
    /// <summary>
    /// A ball that knocks down every pin, as an argument to Throw.
    /// </summary>
    protected const string All = "1 2 3 4 5 6 7 8 9 10";

    protected readonly StringWriter output = new StringWriter();

    protected readonly Lane lane;

    protected LaneTest()
    {
        // Each test gets its own empty settings file, so choices saved by one test never reach
        // another. Dispose deletes it.
        PlayerPrefs.path = Path.GetTempFileName();
        // The tilt command leaves Input.acceleration set, and it is static, so it is cleared
        // before the next scene is built.
        Input.acceleration = Vector3.zero;
        // Set before the Lane is built, so that what the launch prints is captured too.
        Console.SetOut(output);
        lane = new Lane();
    }

    protected GameManager Game => lane.game;

    protected string Printed => output.ToString();

    protected string Banner => Game.playerNumberAnimation.GetComponent<Text>().text;

    protected void StartGame(int players)
    {
        lane.Do("players " + players);
        lane.Do("start");
    }

    /// <summary>
    /// Each ball is the list of pins it knocks down.
    /// </summary>
    protected void Throw(params string[] balls)
    {
        foreach (string pins in balls)
        {
            // A 300 px swipe from the middle of the screen; the words after it are the pins that
            // fall.
            lane.Do("throw 300 " + pins);
        }
    }

    protected void Gutters(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // An empty pin list throws a ball that knocks down nothing.
            Throw(string.Empty);
        }
    }

    public void Dispose() => File.Delete(PlayerPrefs.path);
}

public class JobTests : LaneTest
{
    [Fact]
    public void LaunchRestoresTheSavedChoicesAndEasesTheCamera()
    {
        lane.Do("next");
        lane.Do("music");
        // These are cleared first, so the asserts below can only pass if the second launch sets
        // them again.
        Application.targetFrameRate = 0;
        Screen.sleepTimeout = 0;
        Input.gyro.enabled = false;
        // Cleared so that "sound: Track2" has to come from the relaunch and not from the first
        // "music".
        output.GetStringBuilder().Clear();

        // PlayerPrefs.path still points to this test's file, so the relaunch reads the ball and
        // track saved by "next" and "music" above.
        Lane restarted = new Lane();

        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        Assert.True(Input.gyro.enabled);
        Assert.Equal("Ball2", restarted.game.selectedBall.sprite.name);
        Assert.Contains("sound: Track2", Printed);
        Assert.Equal(0.45f, restarted.game.logoAnimation["DancingLogo"].speed);
        Assert.Contains("ads: start", Printed);
        restarted.Frames(1.5f);
        // After 1.5 s the camera is still on its way; after 3 s it rests on FeedingPos, which Lane
        // places at (-56, 4, -156).
        Assert.NotEqual("(-56.00, 4.00, -156.00)", restarted.game.cameraTransform.position.ToString());
        restarted.Frames(1.5f);
        Assert.Equal("(-56.00, 4.00, -156.00)", restarted.game.cameraTransform.position.ToString());
    }

    [Fact]
    public void ChangeMusicWrapsSavesAndMutesOnTheEmptyTrack()
    {
        GameObject mute = Game.musicButton.transform.FindChild("Mute").gameObject;
        // Starting from track 0 in a new settings file, two presses reach track 2, which is the
        // null entry in musics.
        lane.Do("music");
        lane.Do("music");

        Assert.True(mute.activeSelf);
        Assert.Equal(0.1f, Game.logoAnimation["DancingLogo"].speed);
        Assert.Equal(2, PlayerPrefs.GetInt("ActiveMusic", 0));

        // A third press goes back round to track 0 and brings the music back.
        lane.Do("music");

        Assert.False(mute.activeSelf);
        Assert.Equal(1.5f, Game.logoAnimation["DancingLogo"].speed);
        Assert.Equal(0, PlayerPrefs.GetInt("ActiveMusic", 0));
    }

    [Fact]
    public void ChooseBallWrapsBothWaysAndSaves()
    {
        // Stepping back from the first ball wraps round to the last one: index 2, whose art is
        // named Ball3.
        lane.Do("prev");

        Assert.Equal("Ball3", Game.ballMaterial.mainTexture.name);
        Assert.Equal("Ball3", Game.selectedBall.sprite.name);
        Assert.Equal(2, PlayerPrefs.GetInt("SelectedBall", 0));

        lane.Do("next");

        Assert.Equal("Ball1", Game.ballMaterial.mainTexture.name);
    }

    [Fact]
    public void GameSetupTakesPlayersAndControlMethod()
    {
        lane.Do("players 2");
        lane.Do("control 1");

        Assert.Equal(2, Game.gamePlayerNumber);
        Assert.Equal(ControlMethod.Flick, Game.controlMethod);
    }

    [Fact]
    public void StartGameShowsThePlayersRowsClearedAndFeedsTheBall()
    {
        StartGame(3);
        // A first game with three players is played and left, so the asserts below check that a
        // two-player start clears what it left.
        Throw(All);
        lane.Do("menu");
        StartGame(2);

        Assert.Equal("P2", Game.scoreBoard.FindChild("Player2").FindChild("Name").GetComponent<Text>().text);
        Assert.False(Game.scoreBoard.FindChild("Player3").gameObject.activeSelf);
        // The first frame of player 1 holds a strike from the earlier game and must now be blank.
        Assert.Equal(string.Empty, lane.Frame(0, 0));
        Assert.Equal(294, Game.scoreBoard.GetComponent<RectTransform>().sizeDelta.y);
        Assert.Equal(100, Game.scoreBoard.FindChild("ShootOrder").GetComponent<RectTransform>().anchoredPosition3D.x);
        Assert.True(Game.pinLight.activeSelf);
        Assert.Contains("Head plays LoadForTheFirstTime", Printed);
        Assert.Contains("Player plays FeedBall", Printed);
        Assert.Equal("PLAYER\n1", Banner);
    }

    [Fact]
    public void AThrowTakesItsSpeedFromTheControlMethodAndTiltSteersIt()
    {
        lane.Do("control 1");
        StartGame(1);
        Throw(string.Empty);

        // With Flick, a 300 px swipe throws the ball straight along z at 56.25.
        Assert.Contains("ball velocity (0.00, 0.00, 56.25)", Printed);
        Assert.Contains("BallChange plays DisableChange", Printed);

        lane.Do("control 0");
        lane.Do("tilt 0.5");

        // Tilting 0.5 for the three seconds after the command moves the player from x -56 to -53.
        Assert.Equal("(-53.00, 0.00, -152.00)", Game.rootTransform.position.ToString());

        lane.Do("stuck 200");
        Vector3 velocity = Game.activeBall.GetComponent<Rigidbody>().velocity;

        // 37.5 is 200/300 of the 56.25 seen for a 300 px flick, and the tilt still set from above
        // gives the ball a sideways x.
        Assert.Equal(37.5, velocity.z, 2);
        Assert.True(velocity.x > 0);
        Assert.Equal(-150, Game.cameraTransform.position.z, 1);
    }

    [Fact]
    public void AScoredBallMarksTheBoardAndThePinsAndMovesOn()
    {
        StartGame(1);
        // Nine of the ten pins fall, so Pin10 stays fully shown on the UI while the fallen ones
        // fade to 0.2.
        Throw("1 2 3 4 5 6 7 8 9");

        Assert.Equal("9", lane.Frame(0, 0));
        Assert.Equal(1f, Game.uiPins.FindChild("Pin10").GetComponent<Image>().color.a);
        Assert.Equal(0.2f, Game.uiPins.FindChild("Pin1").GetComponent<Image>().color.a);
        Assert.Contains("Head plays HoldAndClean", Printed);

        Throw(string.Empty);

        Assert.Equal("9 - (9)", lane.Frame(0, 0));
        Assert.Contains("Head plays CleanAndReload", Printed);
        Assert.Equal(176, Game.scoreBoard.FindChild("ShootOrder").GetComponent<RectTransform>().anchoredPosition3D.x);
    }

    [Fact]
    public void AStuckBallIsScoredFromTheNewBallButton()
    {
        StartGame(1);
        // The pins fall but the ball never reaches the pit, so the frame waits until the new ball
        // button is pressed.
        lane.Do("stuck 300 1 2 3");

        Assert.True(Game.newBallButton.activeSelf);

        lane.Do("newball");
        Throw(string.Empty);

        Assert.False(Game.newBallButton.activeSelf);
        Assert.Equal("3 - (3)", lane.Frame(0, 0));
    }

    [Fact]
    public void GameOverStopsTimeUntilContinueGoesToTheMenu()
    {
        StartGame(1);
        // One player, ten frames of two gutter balls each, ends the game.
        Gutters(20);

        Assert.Equal("GAME OVER", Banner);
        Assert.True(Game.continueButton.activeSelf);
        Assert.Equal(0, Time.timeScale);

        lane.Do("continue");

        Assert.Equal(1, Time.timeScale);
        Assert.Contains("Menu plays MenuGameToMenu", Printed);

        // A second game is played to its end and left through the menu, and a third must then
        // score from nothing.
        StartGame(1);
        Gutters(20);
        lane.Do("menu");
        StartGame(1);
        Throw("1 2");

        Assert.Equal("2", lane.Frame(0, 0));
    }

    [Fact]
    public void LeavingAGameClearsTheLaneAndTakesTheCameraBack()
    {
        StartGame(1);
        // Leaving while a stuck ball is on the lane, with the new ball button shown, checks that
        // the menu clears both.
        lane.Do("stuck 300");
        lane.Do("menu");

        Assert.Contains("Menu plays MenuGameToMenu", Printed);
        Assert.Equal(string.Empty, Banner);
        Assert.False(Game.newBallButton.activeSelf);
        Assert.Equal(0, Game.uiPins.GetComponent<CanvasGroup>().alpha);
        Assert.False(Game.pinLight.activeSelf);
        Assert.Equal("(-56.00, 4.00, -156.00)", Game.cameraTransform.position.ToString());
    }

    [Fact]
    public void InfoOpensTheMakersPage()
    {
        lane.Do("info");

        Assert.Contains("open http://facebook.com/mivalix", Printed);
    }

    [Fact]
    public void AdsAreLoadedAndShownDuringPlay()
    {
        StartGame(1);
        Throw(string.Empty);

        Assert.Contains("ads: show interstitial", Printed);
        Assert.Contains("ads: load interstitial", Printed);
    }

    [Fact]
    public void PlayAudioPlaysTheSoundOnTheMainCamera()
    {
        // SoundType declares no members, so the index is cast; sounds[1] is the placeholder named
        // Sound2 because Art numbers from 1.
        Game.PlayAudio((SoundType)1, 0.5f);

        Assert.Equal("Sound2", Camera.main.GetComponent<AudioSource>().clip.name);
        Assert.Contains("sound: Sound2 after 0.5 s", Printed);
    }
}

public class RuleTests : LaneTest
{
    [Fact]
    public void APerfectGameScores300()
    {
        StartGame(1);

        // Twelve strikes: one each for frames one to nine, then three in the tenth.
        for (int i = 0; i < 12; i++)
        {
            Throw(All);
        }

        Assert.Equal("X (30)", lane.Frame(0, 0));
        Assert.Equal("X X X (300)", lane.Frame(0, 9));
    }

    [Fact]
    public void SpareAndStrikeTakeTheirBonusBalls()
    {
        StartGame(1);
        // A spare (7 then 3) scores 10 plus the next ball's 10 = 20; the strike scores 10 + 4 + 0
        // = 14, giving 34; the open 4 then brings it to 38.
        Throw("1 2 3 4 5 6 7", "8 9 10", All, "1 2 3 4", string.Empty);

        Assert.Equal("7 / (20)", lane.Frame(0, 0));
        Assert.Equal("X (34)", lane.Frame(0, 1));
        Assert.Equal("4 - (38)", lane.Frame(0, 2));
    }

    [Fact]
    public void TheTenthFrameBonusBallsAreMarkedAndEndTheGame()
    {
        StartGame(1);
        Gutters(18);
        // In the tenth frame, a strike followed by 3 and the other 7 pins scores 20, and the game
        // ends after the third ball.
        Throw(All, "1 2 3", "4 5 6 7 8 9 10");

        Assert.Equal("X 3 / (20)", lane.Frame(0, 9));
        Assert.Equal("GAME OVER", Banner);

        lane.Do("continue");
        StartGame(1);
        Gutters(19);
        // Here the tenth frame is a gutter and then a spare, which earns a single bonus ball: 10 +
        // 5 = 15.
        Throw(All, "1 2 3 4 5");

        Assert.Equal("- / 5 (15)", lane.Frame(0, 9));
        Assert.Equal("GAME OVER", Banner);
    }

    [Fact]
    public void ANewGameAfterLeavingOnATenthFrameStrikeStartsClean()
    {
        StartGame(1);
        Gutters(18);
        // Leaving right after a strike in the tenth frame, which would still be owed its bonus
        // balls.
        Throw(All);
        lane.Do("menu");
        StartGame(1);
        Throw("1 2");

        Assert.Equal("2", lane.Frame(0, 0));
    }

    [Fact]
    public void ASevenTenSplitPlaysTheSplitAnimationAndAStrikeDoesNot()
    {
        StartGame(1);
        // Everything falls except pins 7 and 10.
        Throw("1 2 3 4 5 6 8 9");

        Assert.Contains("Split plays", Printed);
        Assert.DoesNotContain("ShowHidePinsUI", Printed);

        Throw(string.Empty);
        output.GetStringBuilder().Clear();
        Throw(All);

        Assert.Contains("Strike plays", Printed);
        Assert.DoesNotContain("Split plays", Printed);
    }

    [Fact]
    public void TwoPlayersTakeTurnsFrameByFrameUntilTheLastTenth()
    {
        StartGame(2);

        // Each frame, player 1 knocks down one pin and player 2 knocks down two, so after ten
        // frames the totals are 10 and 20.
        for (int frame = 0; frame < 10; frame++)
        {
            Throw("1", string.Empty);

            Assert.Equal("PLAYER\n2", Banner);

            Throw("1 2", string.Empty);
        }

        Assert.Equal("1 - (10)", lane.Frame(0, 9));
        Assert.Equal("2 - (20)", lane.Frame(1, 9));
        Assert.Equal("GAME OVER", Banner);
    }

    [Fact]
    public void ATouchStartingAtTheScreensEdgeDoesNotThrow()
    {
        StartGame(1);

        // The screen is 1080 wide, so 100 and 1000 are near its edges, far from the middle at 540
        // that Lane.Throw uses; each swipe goes 300 px up from the screen's middle height.
        foreach (float x in new[] { 100f, 1000f })
        {
            lane.TouchAt(TouchPhase.Began, x, 960);
            lane.TouchAt(TouchPhase.Moved, x, 1260);
            lane.TouchAt(TouchPhase.Ended, x, 1260);
        }

        lane.Frames(2);

        Assert.DoesNotContain("plays Throw", Printed);
    }
}
