/*
 * Runs a scripted end sequence: `Shots` entries are switched on and off, the dialogue line
 * currently shown by `EndManager` is matched against exact strings on each advancing left click,
 * and those matches fire animations, music changes, achievements and timed cues. Timed cues go
 * through `timer` and `cutsceneID`, which `Update` checks each frame to start the next dialogue
 * part, change shots or load the next scene. While `Shots[12]` is active and the playable part has
 * not ended, a point-and-click mode takes over. In that mode `playableClam` walks horizontally to
 * clicked points and can be sent to tagged objects by right click, interacting on arrival. A
 * dialogue line containing " * push *" ends that mode and hands control back to the scripted
 * branch.
 */
using UnityEngine;

public class EndClam : MonoBehaviour
{
    /// <summary>
    /// World units per second that `movePlayer` moves `playableClam` along x.
    /// </summary>
    public float speed = 4f;
    /// <summary>
    /// Units per second by which `playableClam`'s y scale grows or shrinks while `extend` is
    /// toggled.
    /// </summary>
    public float extendSpeed = 1f;
    /// <summary>
    /// Target point for `playableClam`. Only its x is followed by `movePlayer`, and arrival is
    /// detected by x alone in `checkIfWalking`.
    /// </summary>
    private Vector3 Destination;
    /// <summary>
    /// Positions of `playableClam` on this frame and the previous one. `walking` is true when they
    /// differ.
    /// </summary>
    private Vector3 curPos, lastPos;
    public string Emotion = "Normal";
    /// <summary>
    /// True while `playableClam` moved since the last frame. It feeds the "Walking" animator bool
    /// and blocks dialogue advancing mid-walk.
    /// </summary>
    private bool walking;
    private Animator anim;

    /// <summary>
    /// The interaction currently pending or running. A non-null value blocks right-click selection,
    /// and clearing it also clears `pickingUp` on the next `Update`.
    /// </summary>
    [HideInInspector]
    public EndInteractable interactable;
    /// <summary>
    /// Guards against starting the same interaction twice. It is set true once dialogue or a
    /// monologue has been launched, so arrival in `checkIfWalking` fires only once.
    /// </summary>
    public bool interacted;
    /// <summary>
    /// Object whose `EndInteractable` drives the scripted dialogue parts started by `startThatShit`
    /// and `startCertain`.
    /// </summary>
    public GameObject interact;
    /// <summary>
    /// The pickable object used in the playable part. It is hidden after pickup and shown again
    /// when certain lines are reached.
    /// </summary>
    public GameObject remoteThing;

    /// <summary>
    /// When true, `playableClam` stretches toward y scale 2.8; otherwise it shrinks back toward
    /// 1.7.
    /// </summary>
    public bool extend;
    /// <summary>
    /// Facing flag: 1 means facing right and mirrors `playableClam` in `layerMode`; 0 means the
    /// default facing.
    /// </summary>
    int direction;

    /// <summary>
    /// Scene shots addressed by fixed index throughout. Reordering this array in the inspector
    /// changes which object each cue affects.
    /// </summary>
    public GameObject[] Shots;
    private EndManager dMan;
    private Inventory inv;
    /// <summary>
    /// Alpha lost per second by `Shots[0]`'s sprite once `fadeIn` is set. At 1, a fully opaque
    /// sprite is gone in one second.
    /// </summary>
    public float fadeSpeed = 1f;
    /// <summary>
    /// Set by the " You’re dumb." line to start fading out `Shots[0]`.
    /// </summary>
    private bool fadeIn;
    /// <summary>
    /// Makes `startThatShit` run only on the first frame of the scripted branch.
    /// </summary>
    private bool started;

    public Animator clamAnim;
    /// <summary>
    /// Animators addressed by index for scripted cues. Index 0 also gates clicks in
    /// `setDestination` while it plays "BulldozerUp" or "BulldozerWave".
    /// </summary>
    public Animator[] anims;
    /// <summary>
    /// Selects which action runs when `timer` or `timer2` expires. Values 0–5, 7, 8 and 11–14 are
    /// handled in `Update`'s timer switch; 6 is handled in the playable branch.
    /// </summary>
    private int cutsceneID;

    //last playable shit
    public Animator playableAnim;
    /// <summary>
    /// Character moved, scaled and mirrored during the playable part. `Awake` also reads its
    /// position as the initial `Destination`.
    /// </summary>
    public GameObject playableClam;
    /// <summary>
    /// Set by the " * push *" line. From then on `Update` uses the scripted branch even while
    /// `Shots[12]` is still active.
    /// </summary>
    private bool doneWithPlayable;

    private MusicManager music;

    [Header("Music")]
    public AudioClip ambience;

    private showdownScript shwdnScript;
    /// <summary>
    /// True from a right click on the object named "Remote" until the pickup finishes or
    /// `interactable` becomes null. It blocks most click handling meanwhile.
    /// </summary>
    bool pickingUp;

    /// <summary>
    /// Absolute `Time.time` deadline for the `cutsceneID` switch. A value of -1, or any value not
    /// above 0, means no cue is pending.
    /// </summary>
    private float timer = -1f;
    /// <summary>
    /// Deadline for the remote pickup cue in the playable branch, with -1 meaning disarmed. It is
    /// set 0.3 s after pickup begins.
    /// </summary>
    private float timer2 = -1f;

    /// <summary>
    /// Swaps the music source's clip to `ambience` and restarts playback. Because Unity runs
    /// `Awake` before `Start`, the scene references below are already cached when this runs.
    /// </summary>
    void Start()
    {
        shwdnScript = FindObjectOfType<showdownScript>();

        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = ambience;
        FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// Shows the first shot and caches scene managers. Setting `Destination` to `playableClam`'s
    /// own position keeps `movePlayer` from moving it before any click.
    /// </summary>
    void Awake()
    {
        Shots[0].SetActive(true);
        Destination = playableClam.transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<EndManager>();
        music = FindObjectOfType<MusicManager>();
        inv = FindObjectOfType<Inventory>();
    }

    /// <summary>
    /// Restores music volume after shots that set it to 0. It takes the `cornerMenu` slider value
    /// when such a menu exists in the scene, and otherwise uses full volume, 1.
    /// </summary>
    void volumeBack()
    {
        if (FindObjectOfType<cornerMenu>() != null)
            FindObjectOfType<MusicManager>().aud.volume = FindObjectOfType<cornerMenu>().volSlider.value;
        else
            FindObjectOfType<MusicManager>().aud.volume = 1;
    }

    // Update is called once per frame
    void Update()
    {
        print(pickingUp + "    " + interactable);
        // Releasing the interaction also ends any pickup state, so cancelling a remote pickup
        // never leaves clicks blocked.
        if (interactable == null)
        {
            pickingUp = false;
        }

        // Holding the left button removes the hover popup of the current interactable on every
        // frame it is held.
        if (Input.GetMouseButton(0) && interactable != null)
        {
            interactable.destroyPopup();
        }

        // Playable mode runs only after the " As it will you, duck!" line activated `Shots[12]`,
        // and ends once " * push *" sets `doneWithPlayable`. Input is read before movement, so a
        // click changes `Destination` on the same frame the character starts walking.
        if (Shots[12].activeSelf && !doneWithPlayable)
        {
            playableAnim.SetBool("Walking", walking);
            playableTime();
            layerMode();
            movePlayer();
            checkIfWalking();
            switch (cutsceneID)
            {
                // The pickup cue set in `checkIfWalking`: 0.3 s after the pickup animation starts,
                // the remote's dialogue begins at part 0. The remote is then hidden, and
                // `pickingUp` and `timer2` are reset so the cue fires once.
                case 6:
                    if(timer2 > 0 && Time.time > timer2)
                    {
                        startCertainTwo(0);
                        remoteThing.GetComponent<EndInteractable>().destroyPopup();
                        remoteThing.SetActive(false);
                        pickingUp = false;
                        timer2 = -1;
                    }
                    break;
            }
            // Scale changes by `extendSpeed * Time.deltaTime` per frame, and the limit is tested
            // before the step, so the result can pass 2.8 or 1.7 by up to one frame's step. At
            // `extendSpeed` 1, going from 1.7 to 2.8 takes about 1.1 s.
            if(extend)
            {
                if (playableClam.transform.localScale.y < 2.8f)
                    playableClam.transform.localScale = new Vector3(playableClam.transform.localScale.x, playableClam.transform.localScale.y + extendSpeed * Time.deltaTime, playableClam.transform.localScale.z);
            }
            else
            {
                if (playableClam.transform.localScale.y > 1.7f)
                    playableClam.transform.localScale = new Vector3(playableClam.transform.localScale.x , playableClam.transform.localScale.y - extendSpeed * Time.deltaTime, playableClam.transform.localScale.z);
            }
        }
        else
        {
            // Scripted mode: left clicks advance dialogue and fire line cues, and right clicks
            // still select tagged objects.
            setDestination();
            // Each frame lowers the alpha and also forces the sprite's RGB to black. Once alpha
            // reaches 0 or below, it stops changing.
            if (fadeIn)
            {
                if (Shots[0].GetComponent<SpriteRenderer>().color.a > 0)
                {
                    Shots[0].GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, Shots[0].GetComponent<SpriteRenderer>().color.a - fadeSpeed * Time.deltaTime);
                }
            }
            // The first scripted dialogue must start only once, on the first frame this branch
            // runs.
            if (!started)
            {
                startThatShit();
                started = true;
            }

            // This is re-run every frame while `Shots[7]`'s animator is in "FlyingIdle", which
            // pushes `timer` 2 s forward each time. Case 4 therefore fires about 2 s after that
            // state ends.
            if(Shots[7].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("FlyingIdle"))
            {
                Shots[10].SetActive(true);
                Shots[6].SetActive(false);
                timer = Time.time + 2;
                cutsceneID = 4;
            }

            // One-shot cue dispatcher. Most cases start a dialogue part on `interact` and disarm
            // with -1. Chained cases instead set a new `cutsceneID` and deadline, so several steps
            // play in sequence without input.
            if (timer > 0 && Time.time > timer)
            {
                switch (cutsceneID)
                {
                    case 0:
                        startCertain(41);
                        timer = -1;
                        break;
                    // Chain: two seconds of timing become 5 s for the " Oh, right." cue, then 1 s
                    // after swapping `Shots[4]` for `Shots[5]`, case 2 starts dialogue part 42.
                    case 1:
                        Shots[4].SetActive(false);
                        Shots[5].SetActive(true);
                        timer = Time.time + 1;
                        cutsceneID = 2;
                        break;
                    case 2:
                        startCertain(42);
                        timer = -1;
                        break;
                    case 3:
                        startCertain(43);
                        timer = -1;
                        break;
                    case 4:
                        startCertain(50);
                        timer = -1;
                        break;
                    // Reached after " * push *": 3 s later the playable shot gives way to
                    // `Shots[13]` and the music is paused. After another 5 s, case 7 switches to
                    // `Shots[14]` and starts part 51.
                    case 5:
                        Shots[12].SetActive(false);
                        Shots[13].SetActive(true);
                        shwdnScript.pauseAll();
                        timer = Time.time + 5;
                        cutsceneID = 7;
                        break;
                    case 7:
                        Shots[13].SetActive(false);
                        Shots[14].SetActive(true);
                        shwdnScript.changeSetting("100", true);
                        volumeBack();
                        startCertain(51);
                        timer = -1;
                        break;
                    // Follows the muted shot set up by the " He took a beating…" line. It returns
                    // to `Shots[14]`, restores volume and starts part 52.
                    case 8:
                        Shots[15].SetActive(false);
                        Shots[14].SetActive(true);
                        volumeBack();
                        startCertain(52);
                        timer = -1;
                        break;
                    case 11:
                        startCertain(57);
                        timer = -1;
                        break;
                    // Chain after " Be good, and be honest.": 1.5 s later `Shots[19]` replaces
                    // `Shots[14]`, and 3 s after that case 13 starts part 59.
                    case 12:
                        Shots[19].SetActive(true);
                        Shots[14].SetActive(false);
                        cutsceneID = 13;
                        timer = Time.time + 3;
                        break;
                    case 13:
                        startCertain(59);
                        timer = -1;
                        break;
                    // Reached 1 s after " So what happens now?" is clicked past. It leaves this
                    // scene through `LevelManager`.
                    case 14:
                        FindObjectOfType<LevelManager>().LoadScene("LastCubicle");
                        timer = -1;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Same setup as `startCertain`, but on `remoteThing`'s `EndInteractable`. It sets `target1` to
    /// that object, enables choices and starts at `part`. Setting `interacted` last keeps
    /// `checkIfWalking` from re-triggering this interaction when the character reaches the new
    /// `Destination`.
    /// </summary>
    void startCertainTwo(int part)
    {
        interactable = remoteThing.GetComponent<EndInteractable>();
        interacted = false;
        interactable.target1 = interactable.gameObject;
        interactable.target2 = this.gameObject;
        interactable.dialogueChoices = true;
        interactable.done = false;
        Destination = interactable.targetPosition;
        lookAtDestination();
        resetEmotion();
        interactable.StartDialogue(part);
        interacted = true;
    }

    /// <summary>
    /// Derives depth and width from height each frame. For example, y = -2 gives z = 3 and x scale
    /// 1.7 - 3/12 = 1.45, while y = 1 gives z = 6 and x scale 1.2, so higher positions are drawn
    /// narrower and at a greater z.
    /// </summary>
    void layerMode()
    {
        playableClam.transform.position = new Vector3(playableClam.transform.position.x, playableClam.transform.position.y, playableClam.transform.position.y + 5f);
        // The width is rebuilt from position rather than from the previous scale. Because of that,
        // the mirroring below never compounds across frames.
        playableClam.transform.localScale = new Vector3(-playableClam.transform.position.z / 12f + 1.7f, playableClam.transform.localScale.y, playableClam.transform.localScale.z);
        // Facing right is shown by a negative x scale.
        if (direction == 1)
        {
            playableClam.transform.localScale = new Vector3(-playableClam.transform.localScale.x, playableClam.transform.localScale.y, playableClam.transform.localScale.z);
        }
        else
        {
            playableClam.transform.localScale = new Vector3(playableClam.transform.localScale.x, playableClam.transform.localScale.y, playableClam.transform.localScale.z);
        }
    }

    /// <summary>
    /// Detects movement by exact comparison with last frame's position. When the character stands
    /// still, it completes a pending interaction once it is at the target x.
    /// </summary>
    void checkIfWalking()
    {
        curPos = playableClam.transform.position;
        // `movePlayer` changes only x, so any frame without a step leaves the position identical
        // to the last one.
        if (curPos == lastPos)
        {
            walking = false;
            if (interactable != null && !interacted)
            {
                // The exact float match works because `Vector3.MoveTowards` lands exactly on its
                // target once within one step.
                if (Destination.x == playableClam.transform.position.x)
                {
                    direction = interactable.direction;
                    // The object named "Remote" gets a pickup animation instead of immediate
                    // dialogue. The dialogue starts later from case 6, and the early return leaves
                    // `lastPos` unchanged, which is harmless because the position did not move.
                    if(interactable.name == "Remote")
                    {
                        pickingUp = true;
                        playableClam.GetComponent<Animator>().Play("PickingUpRemote");
                        cutsceneID = 6;
                        timer2 = Time.time + 0.3f;
                        interacted = true;
                        return;
                    }
                    
                    // Objects without choices speak their `monologue`, while choice objects open
                    // dialogue at part 0. Either way, `interacted` stops a repeat on the next
                    // still frame.
                    if (interactable.dialogueChoices == false)
                    {
                        interactable.Interact(interactable.monologue);
                        interacted = true;
                    }
                    else
                    {
                        interactable.StartDialogue(0);
                        interacted = true;
                    }
                }
            }
        }
        else
        {
            walking = true;
        }
        lastPos = curPos;
    }

    /// <summary>
    /// Steps `playableClam` along x only, keeping its own y and z, so `Destination`'s y and z have
    /// no effect. At `speed` 4 and 60 fps, each step is about 0.067 units.
    /// </summary>
    void movePlayer()
    {
        float step = speed * Time.deltaTime;
        if (Destination != playableClam.transform.position)
        {
            playableClam.transform.position = Vector3.MoveTowards(playableClam.transform.position, new Vector3(Destination.x, playableClam.transform.position.y, playableClam.transform.position.z), step);
        }
    }

    /// <summary>
    /// Starts dialogue `part` on `interact`, with `interact` as `target1` and this object as
    /// `target2`. It uses the same steps as `startThatShit`, which always uses part 0.
    /// </summary>
    void startCertain(int part)
    {
        interactable = interact.GetComponent<EndInteractable>();
        interacted = false;
        interactable.target1 = interactable.gameObject;
        interactable.target2 = this.gameObject;
        interactable.dialogueChoices = true;
        interactable.done = false;
        Destination = interactable.targetPosition;
        lookAtDestination();
        resetEmotion();
        interactable.StartDialogue(part);
        interacted = true;
    }

    /// <summary>
    /// Starts the opening dialogue on `interact` at part 0. It runs once from `Update` because
    /// `started` gates it.
    /// </summary>
    void startThatShit()
    {
        interactable = interact.GetComponent<EndInteractable>();
        interacted = false;
        interactable.target1 = interactable.gameObject;
        interactable.target2 = this.gameObject;
        interactable.dialogueChoices = true;
        interactable.done = false;
        Destination = interactable.targetPosition;
        lookAtDestination();
        resetEmotion();
        interactable.StartDialogue(0);
        interacted = true;
    }

    /// <summary>
    /// Cancels the running dialogue and forgets the interactable; it does nothing when none is set.
    /// Right-click selection then works again, and `Update` clears `pickingUp`.
    /// </summary>
    void cancelInteraction()
    {
        if (interactable != null)
        {
            interactable.cancelDia();
            interactable = null;
            return;
        }
    }

    /// <summary>
    /// Input handler for the playable part. A left click either advances dialogue, firing line
    /// cues, or sets a walk target; a right click selects a tagged object to walk to.
    /// </summary>
    void playableTime()
    {
        // Clicks are ignored while the pickup animation plays, so the pickup cannot be interrupted
        // by a walk or dialogue advance.
        if (Input.GetMouseButtonDown(0) && !playableClam.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("PickingUpRemote"))
        {
            Vector3 screenPos = Input.mousePosition;
            // Depth 10 in front of the camera is used when converting the mouse position to world
            // space.
            screenPos.z = 10.0f;
            // Dialogue advances only when standing, with dialogue active, no "Button"-tagged
            // objects present and no pickup running. Otherwise the click is treated as a walk
            // command.
            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0 && !pickingUp)
            {
                // The two " * click *" lines differ only by a trailing space. The first turns
                // stretching on and the second turns it off, so the exact spacing of these
                // dialogue strings matters.
                if (dMan.dText.text == " * click *")
                {
                    extend = true;
                }

                if (dMan.dText.text == " * click * ")
                {
                    extend = false;
                }

                // Ends the playable part. The character returns to idle, the crane animations
                // start and case 5 is armed for 3 s later; `doneWithPlayable` switches `Update` to
                // the scripted branch.
                if(dMan.dText.text == " * push *")
                {
                    playableClam.GetComponent<Animator>().Play("IdleAnimation");
                    anims[6].Play("BGCraneAnim");
                    anims[7].Play("CraneNIdle");
                    doneWithPlayable = true;
                    cutsceneID = 5;
                    timer = Time.time + 3;
                }

                // Either of these lines puts the remote back in the scene and returns the
                // character to idle.
                if(dMan.dText.text == " Nah not yet." || dMan.dText.text == " I’ll put this down for now.")
                {
                    playableClam.GetComponent<Animator>().Play("IdleAnimation");
                    remoteThing.SetActive(true);
                }

                if (!dMan.skipSentence())
                {
                }
                // Once the sentence has finished, or dialogue is no longer active, the interaction
                // is released unless "Button"-tagged objects are present.
                if (dMan.IsSentenceDone())
                {
                    if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    {
                        cancelInteraction();
                    }
                }
                if (dMan.dialogueActive == false)
                {
                    if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
                    {
                        cancelInteraction();
                    }
                }
            }
            else
            {
                // Walk commands are ignored while "Button"-tagged objects exist.
                if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
                {
                    // The walk target x is clamped to the range -5.59 to 11. A click at world x 14
                    // sends the character to 11, and one at -8 sends it to -5.59.
                    if (Camera.main.ScreenToWorldPoint(screenPos).x >= 11)
                    {
                        Destination = new Vector3(11, playableClam.transform.position.y, playableClam.transform.position.z);
                    }
                    else if (Camera.main.ScreenToWorldPoint(screenPos).x <= -5.59)
                    {
                        Destination = new Vector3(-5.59f, playableClam.transform.position.y, playableClam.transform.position.z);
                    }
                    else
                    {
                        Destination = new Vector3(Camera.main.ScreenToWorldPoint(screenPos).x, playableClam.transform.position.y, playableClam.transform.position.z);
                    }
                    lookAtDestination();
                    resetEmotion();
                    cancelInteraction();
                }
            }
        }
        // Right click selects a new target only when nothing is pending. The zero-direction
        // raycast tests just the point under the cursor.
        if (Input.GetMouseButtonDown(1) && interactable == null)
        {
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

            if (hit.collider != null)
            {
                if ((GameObject.FindGameObjectsWithTag("Button").Length == 0) && !pickingUp)
                {
                    cancelInteraction();

                    // Drawer items skip walking. This object's own `EndInteractable` immediately
                    // speaks the hit object's `Interactable.monologue`, then its popup is removed.
                    if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                    {
                        interactable = this.GetComponent<EndInteractable>();
                        interacted = false;
                        interactable.target1 = this.gameObject;
                        interactable.target2 = this.gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;
                        interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                        interacted = true;
                        interactable.destroyPopup();
                        return;
                    }

                    // For "ITEM" and "EXAMINE" tags, the character walks to the object's
                    // `targetPosition`, and `checkIfWalking` plays its monologue on arrival
                    // because `dialogueChoices` is false.
                    if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                    {
                        interactable = hit.collider.GetComponent<EndInteractable>();
                        interacted = false;
                        interactable.target1 = this.gameObject;
                        interactable.target2 = this.gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;
                        Destination = interactable.targetPosition;
                        lookAtDestination();
                        resetEmotion();
                    }

                    if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                    {
                        interactable = hit.collider.GetComponent<EndInteractable>();
                        interacted = false;
                        interactable.target1 = this.gameObject;
                        interactable.target2 = this.gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;
                        Destination = interactable.targetPosition;
                        lookAtDestination();
                        resetEmotion();
                    }

                    // NPCs open choice dialogue on arrival, with the NPC as `target1`. Hitting the
                    // object named "Remote" also sets `pickingUp`, so `checkIfWalking` later runs
                    // the pickup path.
                    if (hit.collider.gameObject.tag == "NPC" && interactable == null)
                    {
                        if (hit.collider.gameObject.name == "Remote")
                        {
                            pickingUp = true;
                        }
                        interactable = hit.collider.GetComponent<EndInteractable>();
                        interacted = false;
                        interactable.target1 = interactable.gameObject;
                        interactable.target2 = this.gameObject;
                        interactable.dialogueChoices = true;
                        interactable.done = false;
                        Destination = interactable.targetPosition;
                        lookAtDestination();
                        resetEmotion();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scripted-mode input. Left clicks are ignored while the clam wakes up or `anims[0]` plays its
    /// bulldozer states, and during a pickup. Each accepted click checks the line currently shown
    /// before advancing, so a cue fires when the player clicks past that exact line.
    /// </summary>
    void setDestination()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (!clamAnim.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ClamWakeUp"))
            {
                if (!anims[0].GetCurrentAnimatorStateInfo(0).IsName("BulldozerUp"))
                {
                    if (!anims[0].GetCurrentAnimatorStateInfo(0).IsName("BulldozerWave"))
                    {
                        if (!pickingUp)
                        {
                        
                            Vector3 screenPos = Input.mousePosition;
                            screenPos.z = 10.0f;
                            // Same gate as the playable mode: standing, dialogue active and no
                            // "Button"-tagged objects. Each string below must match the dialogue
                            // text exactly, including leading and trailing spaces.
                            if (!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0)
                            {
                                if (dMan.dText.text == " I should be. After all...")
                                {
                                    shwdnScript.changeSetting("110", true);
                                }
                                if (dMan.dText.text == "     ...     ")
                                {
                                    shwdnScript.restartAndPlay("110", true);
                                }
                                if (dMan.dText.text == " You’re dumb.")
                                {
                                    fadeIn = true;
                                    clamAnim.Play("ClamWakeUp");
                                }

                                // This line already restarted music above. The achievement is
                                // unlocked only when the PlayerPrefs value equals 10, where a
                                // missing key reads as 0, and only if a `SteamScript` exists in
                                // the scene.
                                if(dMan.dText.text == "     ...     " && PlayerPrefs.GetInt("InteractedWithBobby") == 10)
                                {
                                    if(FindObjectOfType<SteamScript>() != null)
                                    {
                                        FindObjectOfType<SteamScript>().UnlockSteamAchievement("medal_07");
                                    }
                                }

                                if (dMan.dText.text == " Get rid of it.")
                                {
                                    shwdnScript.changeSetting("000", false);
                                    Shots[21].GetComponent<AudioSource>().enabled = true;
                                    anims[0].Play("BulldozerUp");
                                    this.GetComponent<CameraShakeTimer>().startShake(14, 0.03f, true);
                                }
                                if (dMan.dText.text == " And I mean, that one there looks pretty menacing.")
                                {
                                    anims[0].Play("BulldozerWave");
                                }
                                if (dMan.dText.text == " What are you talking about??")
                                {
                                    Shots[1].SetActive(true);
                                }
                                if (dMan.dText.text == " It is the most beautiful city in the world!")
                                {
                                    Shots[1].SetActive(false);
                                }
                                if (dMan.dText.text == " He won’t feel a thing.")
                                {
                                    anims[1].Play("Arm3");
                                }

                                if (dMan.dText.text == " And even if you did, I’ve got plenty more!")
                                {
                                    anims[0].Play("BulldozerAway");
                                    this.GetComponent<CameraShakeTimer>().startShake(3, 0.15f, true);
                                }

                                // Arms case 0: 5 s after the crane pickup starts, dialogue part 41
                                // begins.
                                if (dMan.dText.text == " Nothing personnel, kid.")
                                {
                                    anims[2].Play("CranePickUp");
                                    timer = Time.time + 5;
                                    cutsceneID = 0;
                                }

                                // Swaps `Shots[3]` for `Shots[4]` and arms case 1, which later
                                // swaps to `Shots[5]` and starts part 42.
                                if (dMan.dText.text == " Oh, right.")
                                {
                                    Shots[3].SetActive(false);
                                    Shots[4].SetActive(true);
                                    anims[5].SetBool("Shocked", true);
                                    timer = Time.time + 5;
                                    cutsceneID = 1;
                                }

                                // Pauses music and arms case 3 for 5.8 s, then starts part 43.
                                if (dMan.dText.text == " How ironic.")
                                {
                                    shwdnScript.pauseAll();
                                    anims[3].Play("HookAttacked");
                                    anims[4].Play("Clam2SadBlink");
                                    timer = Time.time + 5.8f;
                                    cutsceneID = 3;
                                }

                                if (dMan.dText.text == " Ouch!")
                                {
                                    shwdnScript.restartAndPlay("111", true);
                                    Shots[5].SetActive(false);
                                    Shots[6].SetActive(true);
                                }

                                if (dMan.dText.text == " Only time I can go out is at night, and by then, I’m busy enough fighting crime.")
                                {
                                    anims[5].SetBool("Fist", true);
                                }

                                if (dMan.dText.text == " It just, doesn’t... get... any... easier.")
                                {
                                    anims[5].SetBool("Fist", false);
                                }

                                // Showing `Shots[7]` leads to its "FlyingIdle" state, which
                                // `Update` watches to arm case 4.
                                if (dMan.dText.text == " Have at you!")
                                {
                                    Shots[7].SetActive(true);
                                    Shots[8].SetActive(false);
                                    Shots[9].SetActive(false);
                                }

                                if (dMan.dText.text == " Now surrender to my superior power! ")
                                {
                                    Shots[10].SetActive(false);
                                    Shots[11].SetActive(true);
                                }

                                // Activating `Shots[12]` makes the next `Update` enter the
                                // playable branch.
                                if (dMan.dText.text == " As it will you, duck!")
                                {
                                    Shots[10].SetActive(false);
                                    Shots[11].SetActive(false);
                                    Shots[12].SetActive(true);
                                }

                                // Mutes music and moves to `Shots[15]`. Case 8 restores the volume
                                // and returns to `Shots[14]` 5 s later.
                                if (dMan.dText.text == " He took a beating, and he flew off pretty far, but I’m sure he’s okay.")
                                {
                                    if(FindObjectOfType<SteamScript>() != null)
                                    {
                                        FindObjectOfType<SteamScript>().UnlockSteamAchievement("medal_08");
                                    }

                                    Shots[14].SetActive(false);
                                    Shots[15].SetActive(true);
                                    shwdnScript.changeSetting("000", true);
                                    FindObjectOfType<MusicManager>().aud.volume = 0;
                                    cutsceneID = 8;
                                    timer = Time.time + 5;
                                }

                                if (dMan.dText.text == " I- Um.")
                                {
                                    if (FindObjectOfType<SteamScript>() != null)
                                    {
                                        FindObjectOfType<SteamScript>().UnlockSteamAchievement("medal_09");
                                    }

                                    Shots[14].SetActive(false);
                                    Shots[16].SetActive(true);
                                    FindObjectOfType<MusicManager>().aud.volume = 0;
                                }

                                // `Shots[17]` faces by x scale: 1 after " Now-" and -1 after the
                                // two lines below.
                                if (dMan.dText.text == " Now-")
                                {
                                    Shots[17].transform.localScale = new Vector3(1, 1, 1);
                                }

                                if (dMan.dText.text == " You okay?" || dMan.dText.text == " ...yeah?  ")
                                {
                                    Shots[17].transform.localScale = new Vector3(-1, 1, 1);
                                }

                                if (dMan.dText.text == " But I do.  ")
                                {
                                    anims[8].SetInteger("Sad", 2);
                                }

                                if (dMan.dText.text == " King is no more.")
                                {
                                    anims[9].SetBool("Schocked", true);
                                }

                                if (dMan.dText.text == " Mads.")
                                {
                                    anims[10].SetBool("Turned", true);
                                }

                                if (dMan.dText.text == " Sure.  ")
                                {
                                    anims[11].SetBool("Turned", true);
                                }

                                if (dMan.dText.text == " ...What are you watching? Are you even working? ")
                                {
                                    anims[10].SetBool("Turned", false);
                                }

                                if (dMan.dText.text == "   ...    ")
                                {
                                    anims[10].SetBool("Turned", true);
                                }

                                if (dMan.dText.text == " Hmmmm.")
                                {
                                    anims[10].SetBool("Turned", false);
                                }

                                if (dMan.dText.text == " I don’t know.")
                                {
                                    anims[11].SetBool("Turned", false);
                                }

                                if (dMan.dText.text == " Can I go back to work now?")
                                {
                                    anims[11].SetBool("Turned", true);
                                }

                                if (dMan.dText.text == " No, wait, I mean-")
                                {
                                    anims[11].SetBool("Turned", false);
                                }

                                if (dMan.dText.text == " ...Guys?")
                                {
                                    Shots[18].SetActive(true);
                                }

                                if (dMan.dText.text == " We have ourselves a video game.")
                                {
                                    volumeBack();
                                    Shots[16].SetActive(false);
                                    Shots[14].SetActive(true);
                                }
                                // Arms case 11, which starts dialogue part 57 3 s later.
                                if (dMan.dText.text == " Yeah, me neither.")
                                {
                                    timer = Time.time + 3;
                                    cutsceneID = 11;
                                }

                                // Arms case 12, which begins the two-step chain that ends in
                                // dialogue part 59.
                                if (dMan.dText.text == " Be good, and be honest.")
                                {
                                    Shots[17].SetActive(false);
                                    Shots[20].SetActive(true);
                                    timer = Time.time + 1.5f;
                                    cutsceneID = 12;
                                }

                                if (dMan.dText.text == " .... ")
                                {
                                    if (FindObjectOfType<SteamScript>() != null)
                                    {
                                        FindObjectOfType<SteamScript>().UnlockSteamAchievement("medal_10");
                                    }
                                }

                                if (dMan.dText.text == " I believe you.")
                                {
                                    anims[8].SetInteger("Sad", 0);
                                }

                                // Arms case 14 so the scene changes 1 s after this line.
                                if (dMan.dText.text == " So what happens now?")
                                {
                                    timer = Time.time + 1;
                                    cutsceneID = 14;
                                }

                                if (!dMan.skipSentence())
                                {
                                }

                                // The interaction is released after the sentence finishes, or once
                                // dialogue ends, unless "Button"-tagged objects are present.
                                if (dMan.IsSentenceDone())
                                {
                                    if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
                                    {
                                        cancelInteraction();
                                    }
                                }
                                if (dMan.dialogueActive == false)
                                {
                                    if (GameObject.FindGameObjectsWithTag("Button").Length == 0)
                                    {
                                        cancelInteraction();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // Right-click selection in scripted mode, with the same tag handling as in `playableTime`.
        // Destinations set here still move `playableClam` only if the playable branch runs later.
        if (Input.GetMouseButtonDown(1) && interactable == null)
        {
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

            if (hit.collider != null)
            {
                if ((GameObject.FindGameObjectsWithTag("Button").Length == 0)  && !pickingUp)
                {
                    cancelInteraction();

                    if (hit.collider.gameObject.tag == "ITEM IN DRAWER" && interactable == null)
                    {
                        interactable = this.GetComponent<EndInteractable>();
                        interacted = false;
                        interactable.target1 = this.gameObject;
                        interactable.target2 = this.gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;
                        interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                        interacted = true;
                        interactable.destroyPopup();
                        return;
                    }

                    if (hit.collider.gameObject.tag == "ITEM" && interactable == null)
                    {
                        interactable = hit.collider.GetComponent<EndInteractable>();
                        interacted = false;
                        interactable.target1 = this.gameObject;
                        interactable.target2 = this.gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;
                        Destination = interactable.targetPosition;
                        lookAtDestination();
                        resetEmotion();
                    }

                    if (hit.collider.gameObject.tag == "EXAMINE" && interactable == null)
                    {
                        interactable = hit.collider.GetComponent<EndInteractable>();
                        interacted = false;
                        interactable.target1 = this.gameObject;
                        interactable.target2 = this.gameObject;
                        interactable.dialogueChoices = false;
                        interactable.done = false;
                        Destination = interactable.targetPosition;
                        lookAtDestination();
                        resetEmotion();
                    }

                    if (hit.collider.gameObject.tag == "NPC")
                    {
                        print(hit.collider.gameObject.name);
                        if (hit.collider.gameObject.name == "Remote")
                        {
                            pickingUp = true;
                        }
                        if (interactable == null)
                        {
                            interactable = hit.collider.GetComponent<EndInteractable>();
                            interacted = false;
                            interactable.target1 = interactable.gameObject;
                            interactable.target2 = this.gameObject;
                            interactable.dialogueChoices = true;
                            interactable.done = false;
                            Destination = interactable.targetPosition;
                            lookAtDestination();
                            resetEmotion();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets `Emotion` back to "Normal" whenever a new target or interaction is chosen.
    /// </summary>
    void resetEmotion()
    {
        Emotion = "Normal";
    }

    /// <summary>
    /// Sets `direction` from where `Destination` lies relative to `playableClam`. A target exactly
    /// level with it counts as not to the right, giving 0.
    /// </summary>
    void lookAtDestination()
    {
        if (Destination.x > playableClam.transform.position.x)
        {
            direction = 1;
        }
        else
        {
            direction = 0;
        }
    }
}
