/*
 * Runs a multi-player ten-pin bowling round, with a state machine in Update that moves the camera
 * and character between menu, feeding, aiming and rolling, and turns the player's gesture into a
 * thrown ball. A touch in the middle of the screen records swipe or tilt samples. Its release
 * plays the throw animation, and ThrowBallFromHand then calls Shoot, which turns the samples into
 * forward speed and spin. Two seconds after BallIn is called during a roll, CleanAndReloadPins
 * scores the standing pins through CalculateScorePoints and picks either a full reload or a
 * partial clean. Player, frame and ball counters, per-player pin lists and the scoreboard texts
 * are shared by these steps, and ChangeState snapshots the camera and root pose that the timed
 * blends start from.
 */
using Mivalix.Ads;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    // Variable Assignments

    #region Variable Assignments

    /// <summary>
    /// The labuts prefab. This prefab have all 10 pins.
    /// </summary>
    public GameObject labutsPrefab;

    /// <summary>
    /// The ball prefab. This prefab have a ball and physics material for bowling.
    /// </summary>
    public GameObject ballPrefab;

    /// <summary>
    /// The throw position.
    /// </summary>
    public GameObject throwPos;
    /// <summary>
    /// Camera pose that the menu and new-ball blends move toward; only its position and rotation
    /// are read.
    /// </summary>
    public GameObject feedingPos;

    /// <summary>
    /// The menu canvas.
    /// </summary>
    public GameObject menuCanvas;

    /// <summary>
    /// The game canvas.
    /// </summary>
    public GameObject gameCanvas;

    /// <summary>
    /// The new ball button.
    /// </summary>
    public GameObject newBallButton;

    /// <summary>
    /// The continue button.
    /// </summary>
    public GameObject continueButton;

    /// <summary>
    /// The music button.
    /// </summary>
    public GameObject musicButton;

    /// <summary>
    /// The hand.
    /// </summary>
    public GameObject hand;

    /// <summary>
    /// The root animation.
    /// </summary>
    public Animation rootAnimation;

    /// <summary>
	/// The head animation.
	/// </summary>
	public Animation headAnimation;

    /// <summary>
    /// The player number animation.
    /// </summary>
    public Animation playerNumberAnimation;

    /// <summary>
    /// The logo animation.
    /// </summary>
    public Animation logoAnimation;

    /// <summary>
    /// menuAnimation is driven by clip name for the scoreboard, the pins overlay and menu moves,
    /// while the strike, spare and split components just replay their default clip.
    /// </summary>
    public Animation menuAnimation;
    public Animation strikeAnimation;
    public Animation spareAnimation;
    public Animation splitAnimation;
    public Animation ballChangeAnimation;

    /// <summary>
    /// The root transform.
    /// </summary>
    public Transform rootTransform;

    /// <summary>
    /// The camera transform.
    /// </summary>
    public Transform cameraTransform;

    /// <summary>
    /// The score board.
    /// </summary>
    public Transform scoreBoard;
    public Transform uiPins;
    /// <summary>
    /// The light.
    /// </summary>
    public GameObject pinLight;

    /// <summary>
    /// The control method.
    /// </summary>
    public ControlMethod controlMethod;

    /// <summary>
    /// The sound effects.
    /// </summary>
    public AudioClip[] sounds;

    public AudioClip[] musics;

    /// <summary>
    /// The music audio source.
    /// </summary>
    public AudioSource musicAS;

    /// <summary>
    /// The ball material.
    /// </summary>
    public Material ballMaterial;

    /// <summary>
    /// The ball textures.
    /// </summary>
    public Texture[] ballTextures;

    /// <summary>
    /// The ball sprites.
    /// </summary>
    public Sprite[] ballSprites;

    /// <summary>
    /// The selected ball.
    /// </summary>
    public Image selectedBall;

    /// <summary>
    /// The active 10 pins.
    /// </summary>
    [HideInInspector] public GameObject activePins;

    /// <summary>
    /// The active ball.
    /// </summary>
    [HideInInspector] public GameObject activeBall;

    /// <summary>
    /// The shoot number of game.
    /// </summary>
    [HideInInspector] public int shootNumber = 0;
    /// <summary>
    /// Ball number within the current rack: 0 before its first ball, 1 after it, and 2 ends the
    /// frame. A strike in frames 1 to 9 bumps it twice, once in the scoring switch and once after
    /// the totals, so it jumps straight to 2.
    /// </summary>
    [HideInInspector] public int shootOrder = 0;

    /// <summary>
    /// The rigid of activeBall.
    /// </summary>
    Rigidbody activeBallRigid;

    /// <summary>
    /// The last accelerometer.
    /// </summary>
    Vector3 lastAccelerometer = Vector3.zero;

    // My Variables

    List<GameObject> allPins = new List<GameObject>();

    /// <summary>
    /// Current phase of the round; Update branches on it, and the public callbacks ignore calls
    /// made in the wrong phase.
    /// </summary>
    State state;
    /// <summary>
    /// Time.time at the last ChangeState, used as the start of the timed camera blends and of the
    /// eight second wait for the new ball button.
    /// </summary>
    float stateChangeTime;
    int playerNumber;

    /// <summary>
    /// Start poses snapshotted by ChangeState; Menu and NewBall blend from these, so each blend
    /// starts from wherever the camera and root stood when the state changed.
    /// </summary>
    Vector3 rootPosition;
    Vector3 cameraPos;
    Quaternion cameraRot;
    /// <summary>
    /// Resting position of the character root, read once in Start; the tilt sway and the blends are
    /// both measured from it.
    /// </summary>
    Vector3 rootPos;

    /// <summary>
    /// Players in the game, set by SetGamePlayers; InitializePlayers clears scoreboard rows for
    /// three.
    /// </summary>
    public int gamePlayerNumber = 3;
    /// <summary>
    /// Counts racks cleared inside the tenth frame. Added to shootOrder it selects the scoring
    /// case, and it is cleared whenever a frame ends.
    /// </summary>
    int extraShoots;

    /// <summary>
    /// Gesture samples for the current throw, reset when the throwing finger goes down and read by
    /// Shoot.
    /// </summary>
    List<Vector2> data = new List<Vector2>();

    /// <summary>
    /// One list per player holding the pins felled by each ball in order; the running totals are
    /// rebuilt from it after every ball.
    /// </summary>
    List<List<int>> score = new List<List<int>>();

    /// <summary>
    /// fingerId of the touch that is aiming the ball, or -1 while none is held.
    /// </summary>
    int throwFinger = -1;

    /// <summary>
    /// Index shared by ballTextures and ballSprites, kept in PlayerPrefs so the choice survives
    /// restarts.
    /// </summary>
    int currentBallTexture;

#endregion

    // Unity Functions

    #region Unity Functions

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        Application.targetFrameRate = 60;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        Input.gyro.updateInterval = 60f;
        Input.gyro.enabled = true;

        // Recorded before anything moves the root, so it is the home position for the tilt sway
        // and the blends.
        rootPos = rootTransform.position;

        currentBallTexture = PlayerPrefs.GetInt("SelectedBall", 0);
		UpdateBallTexture();

        // Animation.Play with a clip name stops other clips on the same layer, so moving
        // ShowScoreboard to layer 2 lets ShowHidePinsUI and the menu clips play without cutting it
        // off.
        menuAnimation["ShowScoreboard"].layer = 2;

        PlayMusic();

		AdManager.Start();
    }

    /// <summary>
    /// Plays the track saved under ActiveMusic and matches the dancing logo speed to it;
    /// ChangeMusic keeps the saved index inside musics by wrapping.
    /// </summary>
    private void PlayMusic()
    {
        int currentMusic = PlayerPrefs.GetInt("ActiveMusic", 0);
        musicAS.clip = musics[currentMusic];

        // The Mute child is shown only when the chosen entry in musics has no clip, so an empty
        // slot acts as the mute option.
        musicButton.transform.FindChild("Mute").gameObject.SetActive(!musicAS.clip);

        musicAS.Play();

        // Only the first three tracks set a speed; any other index leaves the logo at the speed
        // last set.
        switch (currentMusic)
        {
            case 0:
                logoAnimation["DancingLogo"].speed = 1.5f;
                break;

            case 1:
                logoAnimation["DancingLogo"].speed = 0.45f;
                break;

            case 2:
                logoAnimation["DancingLogo"].speed = 0.1f;
                break;

            default:
                break;
        }
    }

    public void ChangeMusic()
    {
        // Steps the saved track forward with wrap-around, e.g. with three tracks index 2 goes back
        // to 0.
        PlayerPrefs.SetInt("ActiveMusic", (PlayerPrefs.GetInt("ActiveMusic", 0) + 1) % musics.Length);
        PlayMusic();
    }

    public void OpenInfo()
    {
        Application.OpenURL("http://facebook.com/mivalix");
    }

    /// <summary>
    /// Every state switch goes through here so stateChangeTime and the camera and root snapshots
    /// match the moment the new state began.
    /// </summary>
    private void ChangeState(State newState)
    {
        state = newState;
        stateChangeTime = Time.time;
        cameraPos = cameraTransform.position;
        cameraRot = cameraTransform.rotation;
        rootPosition = rootTransform.position;
    }
     
    public void SetControlMethod(int method)
    {
        // The int comes from the UI and is cast straight to ControlMethod, so it must match that
        // enum's values.
        controlMethod = (ControlMethod)method;
    }

    /// <summary>
    /// Clears all three scoreboard rows, then shows and names the first playerNumber of them and
    /// gives each a fresh pin list.
    /// </summary>
    public void InitializePlayers(int playerNumber)
    {
        score.Clear();

        for (int k = 0; k < 3; k++)
        {
            GetScoreText(k, 0, ScoreType.Name).transform.parent.gameObject.SetActive(false);

            GetScoreText(k, 0, ScoreType.Name).text = string.Empty;

            for (int t = 0; t < 10; t++)
            {
                GetScoreText(k, t, ScoreType.Score).text = string.Empty;
                GetScoreText(k, t, ScoreType.Special).text = string.Empty;
                GetScoreText(k, t, ScoreType.Total).text = string.Empty;

                if (t == 9)
                {
                    GetScoreText(k, t, ScoreType.Final).text = string.Empty;
                }
            }
        }

        for (int i = 0; i < playerNumber; i++)
        {
            GetScoreText(i, 0, ScoreType.Name).text = "P" + (i + 1);

            GetScoreText(i, 0, ScoreType.Name).transform.parent.gameObject.SetActive(true);

            score.Add(new List<int>());
        }

		shootNumber = 0;

        // Board height grows by 120 per extra row from 174 for one player, e.g. 414 for three; it
        // uses gamePlayerNumber, not the argument.
        scoreBoard.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 174 + (gamePlayerNumber - 1) * 120);

        HighlightCurrentShootOnScoreboard();
    }

    public void NextBall()
    {
        currentBallTexture = (currentBallTexture + 1) % ballTextures.Length;
        UpdateBallTexture();
    }

    public void PreviousBall()
    {
        // Adding the length before the modulo keeps the index non-negative, e.g. with five
        // textures index 0 goes to 4.
        currentBallTexture = (currentBallTexture + ballTextures.Length - 1) % ballTextures.Length;
        UpdateBallTexture();
    }

    void UpdateBallTexture()
    {
        ballMaterial.mainTexture = ballTextures[currentBallTexture];
        selectedBall.sprite = ballSprites[currentBallTexture];

        PlayerPrefs.SetInt("SelectedBall", currentBallTexture);
    }

    /// <summary>
    /// Scores the ball just rolled. It counts the pins still upright, appends this ball's count to
    /// the current player's list and writes its mark. It then rebuilds the running totals and
    /// advances the ball, frame and player counters. Returns true when the next ball needs a full
    /// fresh rack.
    /// </summary>
    public bool CalculateScorePoints()
    {
        bool newRack = false;

		List<int> points = score[playerNumber];

        int totalPoint = 10;

        for (int i = 0; i < 10; i++)
        {
            // Greys every pin in the overlay first; the loop below lights up the ones still
            // standing.
            uiPins.FindChild("Pin" + (i + 1)).GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.2f);
        }

        // A split is only possible on the first ball of a rack; any standing pin other than 4, 6,
        // 7 or 10 cancels it below.
        bool split = shootOrder == 0;

        bool end10th = false;

        List<string> directions = new List<string>();

        foreach (var item in activePins.GetComponentsInChildren<Rigidbody>())
        {
            // A pin counts as standing when its up axis is within about 18 degrees of vertical
            // (cosine above 0.95); rigidbodies not tagged Pin are ignored.
            if (item.CompareTag("Pin") && Vector3.Dot(Vector3.up, item.transform.up) > 0.95f)
            {
                totalPoint--;

                // Overlay images are found by the same names as the pin objects.
                uiPins.FindChild(item.name).GetComponent<Image>().color = Color.white;

                if (item.name != "Pin7" && item.name != "Pin10" && item.name != "Pin4" && item.name != "Pin6")
                {
                    split = false;
                }
                else
                {
                    directions.Add(item.name);
                }
            }
        }

        int pinsDown = 0;

        // totalPoint is the pins down on this rack so far; subtracting the balls already rolled on
        // it leaves this ball alone. Example: the first ball leaves 3 standing and stores 7; the
        // second leaves 1, so 9 minus 7 stores 2 and pinsDown becomes 9.
        for (int i = 0; i < shootOrder; i++)
        {
            pinsDown += points[points.Count - 1 - i];
        }

        totalPoint -= pinsDown;

        points.Add(totalPoint);

        pinsDown += totalPoint;

        // Needs a standing pin on the left (4 or 7) and one on the right (6 or 10); && binds
        // tighter than ||, so either side missing clears the split.
        if (!directions.Contains("Pin4") && !directions.Contains("Pin7") || !directions.Contains("Pin6") && !directions.Contains("Pin10"))
        {
            split = false;
        }

        if (split)
        {
            splitAnimation.Play();
        }

        // shootOrder + extraShoots picks the ball. 0 is the first ball on a fresh rack and 1 the
        // second, or the bonus ball after a tenth-frame spare. 2 is the third ball of a tenth frame
        // that began with a strike. CreatePins is the only place that sets shootOrder back to 0,
        // while extraShoots keeps counting until the frame ends.
        switch (shootOrder + extraShoots)
        {
            // First ball on the rack. In frames 1 to 9 a strike goes in the Special box, in the
            // tenth in the Score box, which case 1 later reads to tell the strike-first path
            // apart.
            case 0:

                if (pinsDown == 10)
                {
                    if (shootNumber == 9)
                    {
                        GetScoreText(playerNumber, shootNumber, ScoreType.Score).text = "X";
                    }
                    else
                    {
                        //10.
                        //20.
                        GetScoreText(playerNumber, shootNumber, ScoreType.Special).text = "X";
                    }

                    // Together with the increment after the totals loop this brings shootOrder to
                    // 2 so the frame ends; in the tenth the rack clear raises extraShoots instead
                    // of the second increment.
                    shootOrder++;

                    strikeAnimation.Play();
                }
                else
                {
                    // A miss shows as a dash, any other count as its number.
                    GetScoreText(playerNumber, shootNumber, ScoreType.Score).text = totalPoint == 0 ? "-" : totalPoint.ToString();
                }


                break;

            case 1:

                if (extraShoots == 1)
                {
                    // The first ball of the tenth was a strike, so this is its second ball; else this
                    // is the bonus ball after a spare.
                    if (GetScoreText(playerNumber, shootNumber, ScoreType.Score).text == "X")
                    {
                        GetScoreText(playerNumber, shootNumber, ScoreType.Special).text = pinsDown == 10 ? "X" : totalPoint == 0 ? "-" : totalPoint.ToString();
                        if (pinsDown == 10)
                        {
                            strikeAnimation.Play();
                        }
                    }
                    else
                    {
                        GetScoreText(playerNumber, shootNumber, ScoreType.Final).text = pinsDown == 10 ? "X" : totalPoint == 0 ? "-" : totalPoint.ToString();
                        if (pinsDown == 10)
                        {
                            strikeAnimation.Play();
                        }

                        end10th = true;
                    }
                }
                else if (extraShoots == 2) //X X 20.
                {
                    GetScoreText(playerNumber, shootNumber, ScoreType.Final).text = pinsDown == 10 ? "/" : totalPoint == 0 ? "-" : totalPoint.ToString();

                    end10th = true;

                    if (pinsDown == 10)
                    {
                        strikeAnimation.Play();
                    }
                }
                else
                {
                    //X 10. 20.
                    GetScoreText(playerNumber, shootNumber, ScoreType.Special).text = pinsDown == 10 ? "/" : totalPoint == 0 ? "-" : totalPoint.ToString();
                    // Clearing the rest of the rack with the second ball is a spare, so the spare
                    // clip plays rather than the strike one.
                    if (pinsDown == 10)
                    {
                        spareAnimation.Play();
                    }
                }

                break;

            case 2:

                // X X then a fresh rack (shootOrder 0) shows X for ten; X and a non-strike share the
                // rack with this ball (shootOrder 1), so ten is a spare.
                GetScoreText(playerNumber, shootNumber, ScoreType.Final).text = pinsDown == 10 ? shootOrder == 0 ? "X" : "/" : totalPoint == 0 ? "-" : totalPoint.ToString();

                end10th = true;

                break;

            default:
                break;
        }

        // Running state for the replay below; frame is zero-based, so 9 is the tenth.
        int total = 0;
        int frame = 0;
        int frameBall = 0;
        int framePins = 0;

        // Replays every ball of this player to rebuild the running totals, counting the frame, the
        // ball within it and the pins in that frame so far. Example: balls 10, 3, 4 write 17
        // under frame 1 (10 plus the 3 + 4 bonus) and 24 under frame 2.
        for (int i = 0; i < points.Count; i++)
        {
            var point = points[i];

            framePins += point;

            total += point;

            bool showTotal = false;

            // A strike or spare shows its total only once its bonus balls exist; nextBall and
            // nextTwoBalls stay -1 until then.
            if (framePins == 10)
            {
                int nextBall = -1;
                int nextTwoBalls = -1;

                if (points.Count > i + 1)
                {
                    nextBall = points[i + 1];
                }

                if (points.Count > i + 2)
                {
                    nextTwoBalls = points[i + 1] + points[i + 2];
                }

                switch (frameBall)
                {
                    case 0:

                        if (nextTwoBalls >= 0) //X X 20. .
                        {
                            // Bonus is added only in frames 1 to 9; the tenth frame's extra balls
                            // are already counted as ordinary points.
                            if (frame < 9)
                            {
                                total += nextTwoBalls;
                            }

                            showTotal = true;
                        }

                        break;

                    case 1:

                        if (nextBall >= 0) //X 10. .
                        {
                            if (frame < 9)
                            {
                                total += nextBall;
                            }

                            showTotal = true;
                        }

                        break;

                    default:
                        break;
                }
            }

            // Open frames show their total after the second ball. When the tenth ends, every ball
            // rewrites its column, so the last frame's total appears without waiting for bonus
            // balls.
            if ((framePins < 10 && frameBall == 1) || end10th)
            {
                showTotal = true;
            }

            if (showTotal)
            {
                // A strike inside the tenth frame pushes frame past 9, so it is capped to the last
                // column.
                GetScoreText(playerNumber, Mathf.Min(frame, 9), ScoreType.Total).text = total.ToString();
            }

            frameBall++;

            // A frame closes on a strike or spare, after three balls, after two balls in frames 1
            // to 9, or after two balls in the tenth that did not clear ten.
            if (framePins == 10 || frameBall == 3 || (frameBall == 2 && frame < 9) || (frameBall == 2 && frame == 9 && framePins < 10))
            {
                framePins = 0;
                frameBall = 0;
                frame++;
            }
        }

        // A cleared rack in the tenth earns another ball on fresh pins, so shootOrder is not
        // advanced and extraShoots records it instead.
        if (shootNumber == 9 && pinsDown == 10)
        {
            newRack = true;
            extraShoots++;
        }
        else
        {
			shootOrder++;
        }

		// Frame over: move to the next player, and after the last player to the next frame.
		// shootNumber reaching 10 is what Update and GoToHomePosition treat as the end of the
		// game.
		if (shootOrder == 2 || end10th)
		{
			playerNumber++;

			newRack = true;

			shootOrder = 0;
			extraShoots = 0;

			if (playerNumber == gamePlayerNumber)
			{
				playerNumber = 0;

				shootNumber++;
			}
		}

        if (end10th)
        {
            newRack = true;
        }

        // The standing-pins overlay is shown only when pins remain and the split clip is not
        // already playing.
        if (pinsDown < 10 && !split)
        {
            menuAnimation.Play("ShowHidePinsUI");
        }

		menuAnimation.Play("ShowScoreboard");

        // Requests an interstitial after every ball; ShowAdLately displays it while the next ball
        // is being fed.
        AdManager.LoadInterstitial(false);

        return newRack;
    }

	/// <summary>
	/// Looks up a scoreboard Text by path: PlayerN/Name for names, else PlayerN/ShootM/type name,
	/// where N and M are the zero-based arguments plus one. The ScoreType names must match the
	/// child object names.
	/// </summary>
	Text GetScoreText(int player, int shoot, ScoreType type)
	{
		var p = scoreBoard.FindChild("Player" + (player + 1));

		if (type == ScoreType.Name)
		{
			return p.FindChild(type.ToString()).GetComponent<Text>();
		}

        return p.FindChild("Shoot" + (shoot + 1)).FindChild(type.ToString()).GetComponent<Text>();
	}

    /// <summary>
    /// Moves the row and column markers to the current player and frame, e.g. player index 1 in
    /// frame index 2 puts the row marker at y -183 and the column marker at x 252. After the last
    /// frame it leaves them as they are.
    /// </summary>
    void HighlightCurrentShootOnScoreboard()
    {
        if (shootNumber < 10)
        {
            var p = scoreBoard.FindChild("PlayerOrder").GetComponent<RectTransform>();
            var q = scoreBoard.FindChild("ShootOrder").GetComponent<RectTransform>();

            p.anchoredPosition3D = new Vector3(0, -64 -(playerNumber * 119), 0);

            q.anchoredPosition3D = new Vector3(100 + (shootNumber * 76), -3, 0);
        }
    }

    /// <summary>
    /// Counters are reset before InitializePlayers because it places the scoreboard highlight from
    /// them.
    /// </summary>
    public void StartGame()
    {
        ChangeState(State.Starting);
        shootNumber = 0;
        shootOrder = 0;
        extraShoots = 0;
        playerNumber = 0;
        InitializePlayers(gamePlayerNumber);
        CleanAndReloadPins(true);
        pinLight.SetActive(true);
    }

    public void SetGamePlayers(int players)
    {
        gamePlayerNumber = players;
    }

    /// <summary>
    /// With initial true it only plays the first load animation. Otherwise it scores the ball
    /// first, then plays the full clean-and-reload when the frame ended or a tenth-frame rack was
    /// cleared, else the clip that keeps the standing pins.
    /// </summary>
    public void CleanAndReloadPins(bool initial)
    {
        if (initial)
        {
            headAnimation.Play("LoadForTheFirstTime");
        }
        else
        {
            bool newRack = CalculateScorePoints();

            // Leaving Thrown here also stops any later LateBallInTrigger from scoring the same
            // ball twice.
            ChangeState(State.ThrownEnding);
            newBallButton.SetActive(false);
            continueButton.SetActive(false);

            // newRack is true whenever the frame ended or the tenth frame earned another ball;
            // otherwise the standing pins are kept for the next ball.
            if (shootOrder ==  2 || newRack) //end10th
            {
                headAnimation.Play("CleanAndReload");
            }
            else
            {
                headAnimation.Play("HoldAndClean");
            }
        }
    }

    public void GoToScoreboardPosition()
    {
        HighlightCurrentShootOnScoreboard();
        ChangeState(State.Scoreboard);
    }

    public void GoToHomePosition()
    {
        // ActivateContinute freezes time on the game over screen, so it is released before moving
        // on.
        Time.timeScale = 1;
        continueButton.SetActive(false);
        if (shootNumber == 10)
        {
            //game ended.
            GoToMenu();
        }
        else
        {
            HighlightCurrentShootOnScoreboard();
            ChangeState(State.NewBall);
        }
    }

    /// <summary>
    /// Every call during a roll schedules a check two seconds later, letting pins settle before
    /// they are counted.
    /// </summary>
    public void BallIn()
    {
        if (state == State.Thrown)
        {
            Invoke("LateBallInTrigger", 2);
        }
    }

    /// <summary>
    /// Rechecks the state because several BallIn calls may have queued this; the first one scores
    /// and leaves Thrown, so the rest do nothing.
    /// </summary>
    public void LateBallInTrigger()
    {
        if (state == State.Thrown)
        {
            CleanAndReloadPins(false);
        }
    }

    /// <summary>
    /// Returns the UI to the menu: clears the banner text and hides the buttons, the pins overlay
    /// and the lane light.
    /// </summary>
    public void GameOver()
    {
        ChangeState(State.GameOver);

        menuAnimation.Play("MenuGameToMenu");
        playerNumberAnimation.GetComponent<Text>().text = string.Empty;

        newBallButton.SetActive(false);
        continueButton.SetActive(false);

        uiPins.GetComponent<CanvasGroup>().alpha = 0;

        pinLight.SetActive(false);
    }

    public void GoToMenu()
    {
        // Leaving from the game over screen also restarts the time that ActivateContinute stopped.
        Time.timeScale = 1;

        GameOver();

        // GameOver sets its own state first; this overrides it with Menu so Update blends the
        // camera back to the feeding pose over three seconds.
        ChangeState(State.Menu);
    }

    /// <summary>
    /// Destroys every pin recorded from the previous rack and the rack itself, spawns a new rack
    /// and records each child with a Rigidbody so the next call can clear them.
    /// </summary>
    public void CreatePins()
    {
        while (allPins.Count > 0)
        {
            Destroy(allPins[0]);
            allPins.RemoveAt(0);
        }

        if (activePins != null)
        {
            Destroy(activePins);
        }

        activePins = Instantiate(labutsPrefab);

        foreach (Rigidbody item in activePins.GetComponentsInChildren<Rigidbody>())
        {
            allPins.Add(item.gameObject);
        }

        // A new rack starts at its first ball; the tenth-frame scoring relies on this reset.
        shootOrder = 0;
    }

    /// <summary>
    /// Destroys the previous ball before spawning, so the scene holds at most one.
    /// </summary>
    void CreateBall()
    {
        if (activeBall != null)
        {
            Destroy(activeBall);
        }


        activeBall = Instantiate(ballPrefab);

        activeBallRigid = activeBall.GetComponent<Rigidbody>();

		ballChangeAnimation.Play("DisableChange");
    }

    public void PlayAudio(SoundType type, float delay)
    {
        // Uses the main camera's single AudioSource, so a new sound replaces one still playing;
        // SoundType values index sounds directly.
        Camera.main.GetComponent<AudioSource>().clip = sounds[(int) type];
        Camera.main.GetComponent<AudioSource>().PlayDelayed(delay);
    }

    void DestroyActiveBall()
    {
        if (activeBall != null)
        {
            Destroy(activeBall);
        }
    }

    /// <summary>
    /// Runs every frame in ReadyToThrown. It picks one finger to aim with, records samples while it
    /// moves or rests, and starts the throw animation on release. While no finger is held the
    /// character sways with the device tilt.
    /// </summary>
    void ProcessBallThrowing()
    {
        for (int i = 0; i < Input.touchCount; ++i)
        {
            Touch touch = Input.GetTouch(i);

            if (throwFinger == -1 && touch.phase == TouchPhase.Began)
            {
                // Only a touch in the middle three fifths of the width starts a throw, e.g. on a
                // 1080 pixel wide screen x between 216 and 864.
                if (touch.position.x > (Screen.width / 5f))
                {
                    if (touch.position.x < (4 * Screen.width / 5f))
                    {
                        throwFinger = touch.fingerId;
                        ResetData();
                    }
                }
            }

            if (touch.fingerId == throwFinger)
            {
                if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
                {
                    switch (controlMethod)
                    {
                        case ControlMethod.Swing:

                            // Rate of change of the accelerometer since the last sample; its y
                            // part is stored as power.
                            Vector3 acceleration = (Input.acceleration - lastAccelerometer) / Time.deltaTime;
                            acceleration.x = 0.0f;

                            AddData(acceleration.x, acceleration.y);
                            lastAccelerometer = Input.acceleration;

                            break;

                        case ControlMethod.Flick:

                            // Flick stores the time and the finger height; Shoot turns the first
                            // and last samples into a swipe speed.
                            AddData(Time.realtimeSinceStartup, touch.position.y);

                            break;

                        default:
                            break;
                    }
                }
            }

            if (touch.fingerId == throwFinger)
            {
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    throwFinger = -1;

                    // Shoot runs only when ThrowBallFromHand is called in this state.
                    ChangeState(State.ThrowAnimation);

                    rootAnimation.Play("Throw");
                }
            }
        }

        // Clears the finger if all touches are gone without an Ended phase having been seen.
        if (Input.touchCount == 0)
        {
            throwFinger = -1;
        }

        if (throwFinger == -1)
        {
            // A tilt reading of 1 moves the root 6 units sideways, eased toward that spot at a
            // rate of 8 per second.
            float x = Input.acceleration.x * 6;

            rootTransform.position = Vector3.Lerp(rootTransform.position, rootPos + (x * Vector3.right), Time.deltaTime * 8);
        }
    }

    /// <summary>
    /// Ignores calls outside ThrowAnimation, so one release gives one ball.
    /// </summary>
    public void ThrowBallFromHand()
    {
        if (state == State.ThrowAnimation)
        {
            Shoot();
        }
    }

	/// <summary>
	/// After feeding, clears any leftover finger, enables ball choice and removes the ball from the
	/// previous throw.
	/// </summary>
	public void FeedCompleted()
	{
		if (state == State.Feeding)
		{
            throwFinger = -1;
			ChangeState(State.ReadyToThrown);
			ballChangeAnimation.Play("EnableChange");
			DestroyActiveBall();
		}
	}

    /// <summary>
    /// Called by Invoke four seconds after a new ball starts feeding.
    /// </summary>
    void ShowAdLately()
    {
        AdManager.ShowInterstitial(null);
    }

    // Update is called once per frame
    void Update()
    {
        switch (state)
        {
            case State.Menu:

                // Three second blend from the ChangeState snapshot to the feeding pose; b runs
                // from 0 to 1 and then stays at 1.
                float b = Mathf.Clamp01((Time.time - stateChangeTime) / 3);

                cameraTransform.position = Vector3.Lerp(cameraPos, feedingPos.transform.position, b);

                cameraTransform.rotation = Quaternion.Slerp(cameraRot, feedingPos.transform.rotation, b);
                
                rootTransform.position = Vector3.Lerp(rootPosition, rootPos, b);
				
                break;

            case State.GameOver:
				
				break;

            case State.Starting:

                break;

            // Lasts one frame: builds the rack and moves on to NewBall.
            case State.CreatePins:

                CreatePins();

                ChangeState(State.NewBall);

                break;

            case State.NewBall:

                // Same blend as the menu, but over half a second.
                b = Mathf.Clamp01((Time.time - stateChangeTime) / 0.5f);

                cameraTransform.position = Vector3.Lerp(cameraPos, feedingPos.transform.position, b);

                cameraTransform.rotation = Quaternion.Slerp(cameraRot, feedingPos.transform.rotation, b);

                rootTransform.position = Vector3.Lerp(rootPosition, rootPos, b);

                if (b >= 1)
                {
                    ChangeState(State.Feeding);
                    rootAnimation.Play("FeedBall");
    
                    Invoke("ShowAdLately", 4);
                    
                    // The player banner shows only on the first ball of a rack and only with more
                    // than one player.
                    if (shootOrder == 0)
                    {
                        if (gamePlayerNumber > 1)
                        {
                            playerNumberAnimation.GetComponent<Text>().text = "PLAYER" + "\n" + (playerNumber + 1);
                            playerNumberAnimation.Play("FadeInFadeOut");
                        }
                    }
                }

                break;

            case State.Feeding:

                break;

            case State.ReadyToThrown:

                ProcessBallThrowing();

                break;

            case State.ThrowAnimation:

                break;

            case State.Thrown:

                //Camera moveTowards
                Vector3 targetCameraPosition = activeBall.transform.position + Vector3.up * 2 + Vector3.back * 8;
                // The camera keeps 2 above and 8 behind the ball, with x held at -56, height
                // between 3 and 4 and depth between -150 and 40.
                targetCameraPosition = new Vector3(Mathf.Clamp(targetCameraPosition.x, -56, -56), Mathf.Clamp(targetCameraPosition.y, 3, 4), Mathf.Clamp(targetCameraPosition.z, -150, 40));
                cameraTransform.position = Vector3.Lerp(cameraTransform.position, targetCameraPosition, Time.deltaTime * 6);
                cameraTransform.rotation = Quaternion.Slerp(cameraTransform.rotation, Quaternion.LookRotation(Vector3.forward), Time.deltaTime);
                
                // After 8 seconds in Thrown the new ball button appears.
                if (Time.time > stateChangeTime + 8)
                {
                    newBallButton.SetActive(true);
                }

                // Sideways push from tilt, limited to a tilt of 0.25 for full effect and scaled by
                // the ball's speed so it weakens as the ball slows.
                if (activeBallRigid != null)
                {
                    //Steering with the accelerometer.
                    activeBallRigid.AddForce(Vector3.right * Mathf.Clamp(Input.acceleration.x * 4, -1, 1) * activeBallRigid.velocity.magnitude * 120 * Time.deltaTime);
                }

                break;

            case State.ThrownEnding:

                break;

            case State.Scoreboard:

                // Lasts one frame: it ends the game after the tenth frame or returns to NewBall
                // for the next ball.
                if (shootNumber == 10)
                {
                    playerNumberAnimation.GetComponent<Text>().text = "GAME OVER";
                    playerNumberAnimation.Play("FadeInFadeOut");

                    // Shows the continue button half a second later and freezes time there;
                    // GoToHomePosition or GoToMenu set timeScale back to 1.
                    Invoke("ActivateContinute", 0.5f);

                    ChangeState(State.GameOver);
                }
                else
                {
                    ChangeState(State.NewBall);
                }

                break;

            default:
                break;
        }
    }

    void ActivateContinute()
    {
        Time.timeScale = 0;

        continueButton.SetActive(true);
    }

    #endregion

    // Custom Functions

    #region Custom Functions

    /// <summary>
    /// Resets the data when finger Pressed.
    /// </summary>
    public void ResetData()
    {
        // Baselines the accelerometer so the first Swing sample measures change from the
        // touch-down reading.
        lastAccelerometer = Input.acceleration;
        data.Clear();
    }

    /// <summary>
    /// Adds the data to data list.
    /// </summary>
    /// <param name="spin">Spin.</param>
    /// <param name="power">Power.</param>
    void AddData(float spin, float power)
    {
        // Spin is halved and power is divided by 50 and made positive, e.g. a Flick touch at y
        // 1000 stores 20.
        float x = (spin / 2);
        float z = (power / 50);

        data.Add(new Vector2(x, Mathf.Abs(z)));
    }

    /// <summary>
    /// Shoot ball with datas.
    /// </summary>
    void Shoot()
    {
        // Index of the newest sample; with fewer than three samples the analysis is skipped and
        // the ball leaves at the minimum speed of 0.3.
        int d = data.Count - 1;

        float z = 0.3f;

        float lastSide = 0;

        if (d > 1)
        {
            switch (controlMethod)
            {
                case ControlMethod.Swing:

                    int sign = (int)Mathf.Sign(data[d].x);

                    while (d >= 0 && sign == (int)Mathf.Sign(data[d].x))
                    {
                        float side = data[d].x;
                        if (Mathf.Abs(side) > Mathf.Abs(lastSide))
                        {
                            lastSide = side;
                        }
                        d--;
                    }

                    d = data.Count - 1;
                    // Stored power is never negative and Mathf.Sign gives 1 for zero, so this
                    // walks every sample; z becomes the largest one, held between 0.3 and 2.
                    // Example: samples 0.5, 1.2, 0.8 give 1.2.
                    sign = (int)Mathf.Sign(data[d].y);

                    while (d >= 0 && sign == (int)Mathf.Sign(data[d].y))
                    {
                        float speed = Mathf.Abs(data[d].y);

                        z = Mathf.Clamp(speed, z, 2);
                        d--;
                    }

                    break;

                case ControlMethod.Flick:

                    // Values were scaled in AddData: duration is half the real swipe time, and
                    // distance is the height change over 50, then over screen height. Example: a
                    // 0.2 s swipe from y 200 to 1200 on a 1920 pixel screen gives 20/1920 ≈ 0.0104
                    // over 0.1, times 30 ≈ 3.1, clamped to 2; a downward swipe ends at 0.3.
                    float duration = data[data.Count - 1].x - data[0].x;
                    float distance = (data[data.Count - 1].y - data[0].y) / Screen.height;

                    z = Mathf.Clamp((distance / duration) * 30, z, 2);

                    break;

                default:
                    break;
            }
        }

        lastSide = 0;

        CreateBall();

        // The ball spawns below, behind and to the right of the camera.
        activeBall.transform.position = cameraTransform.position + Vector3.down * 4 + Vector3.back + Vector3.right;

        // Unity's default angular velocity cap is lower than the spin the torque below asks for,
        // so it is raised to 100.
        activeBall.GetComponent<Rigidbody>().maxAngularVelocity = 100;

        // VelocityChange ignores mass: forward speed is 50 times z, 15 to 100 units per second,
        // and the torque adds forward roll about the x axis in proportion.
        activeBall.GetComponent<Rigidbody>().AddForce(((z * Vector3.forward) * 50) + ((lastSide * Vector3.right) * 8), ForceMode.VelocityChange);
        activeBall.GetComponent<Rigidbody>().AddTorque(((z * Vector3.right) * 50), ForceMode.VelocityChange);

        // Thrown makes Update follow the ball with the camera and apply tilt steering.
        ChangeState(State.Thrown);
    }

    #endregion
}
