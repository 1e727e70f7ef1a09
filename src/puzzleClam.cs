/*
 * Drives the player clam in the puzzle scene. Right-clicking an object tagged ITEM, EXAMINE or NPC
 * stores its puzzleInteractable and sets a horizontal Destination. Each Update moves toward it,
 * and once the clam stands still at that x, checkIfWalking starts the monologue or dialogue.
 * Left-clicks advance dialogue through puzzleManager and match specific lines to trigger scene
 * changes and GridPuzzle hint buttons. GridPuzzle reports results through rightAnswer, closeAnswer
 * and wrongAnswer. Walking past x 14 fades a black image in and then loads the next scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class puzzleClam : MonoBehaviour
{
    private Vector3 Destination;
    private Vector3 curPos;
    private Vector3 lastPos;
    /// <summary>
    /// True while the position changed since the previous frame; set by checkIfWalking.
    /// </summary>
    private bool walking=false;

    private Animator anim;
    [HideInInspector]
    public puzzleInteractable interactable;
    /// <summary>
    /// Marks that the current interactable's dialogue has already started, so checkIfWalking does
    /// not start it again.
    /// </summary>
    public bool interacted = false;

    public float speed=4;
    /// <summary>
    /// 1 means facing right and mirrors the sprite in layerMode; 0 leaves it unflipped.
    /// </summary>
    private int direction=0;
    public string Emotion = "Normal";
    private puzzleManager dMan;
    private DrawerScript drawer;

    private Inventory inv;
    public GameObject black;
    public float FadeSpeed = 0.5f;
    public GameObject startD;
    public GameObject puzzleD1;
    public GameObject puzzleDWrong;
    public GameObject puzzleDWin;
    /// <summary>
    /// Guards the opening startD monologue so it plays only once.
    /// </summary>
    private bool done = false;
    public GameObject puzzleClose;
    public GameObject[] apartment;
    public GameObject[] puzzle;

    // Start is called before the first frame update
    void Awake()
    {
        // Starting at the current position keeps movePlayer idle until a click sets a target.
        Destination = transform.position;
        anim = GetComponent<Animator>();
        dMan = FindObjectOfType<puzzleManager>();
        drawer = FindObjectOfType<DrawerScript>();

        hidePuzzle();
    }

    // Update is called once per frame
    void Update()
    {
        // Maps Emotion to the three animator flags; any other string leaves the flags as they
        // were.
        if(Emotion=="Normal"){
            anim.SetBool("ClamAngry",false);
            anim.SetBool("ClamSad",false);
            anim.SetBool("ClamSchocked",false);
        }else{
            if(Emotion=="Angry"){
                anim.SetBool("ClamAngry",true);
                anim.SetBool("ClamSad",false);
                anim.SetBool("ClamSchocked",false);
            }else{
                if(Emotion=="Sad"){
                    anim.SetBool("ClamAngry",false);
                    anim.SetBool("ClamSad",true);
                    anim.SetBool("ClamSchocked",false);
                }else{
                    if(Emotion=="Schocked"){
                        anim.SetBool("ClamAngry",false);
                        anim.SetBool("ClamSad",false);
                        anim.SetBool("ClamSchocked",true);
                    }
                }
            }
        }
        anim.SetBool("Walking",walking);
        anim.SetBool("Talking",dMan.talking);

        // Order matters: checkIfWalking compares with lastPos after movePlayer has moved this
        // frame, and layerMode re-derives depth and scale from the new y.
        movePlayer();
        setDestination();
        checkIfWalking();
        layerMode();

        // interactable is unset on the first frame, so the startD monologue begins at once; done
        // keeps later null states from replaying it.
        if(interactable==null){
            if(!done){
                interactable = startD.GetComponent<puzzleInteractable>();
                
                interactable.target1 = gameObject;
                interactable.target2 = gameObject;
                interactable.dialogueChoices = false;
                interactable.done = false;
                direction = interactable.direction;
                layerMode();
                interactable.Interact(interactable.monologue);
                done = true;
            }
        }

        // Reached by walking to the x 20 destination set in setDestination; with FadeSpeed 0.5 the
        // fade takes two seconds before the scene load.
        if(transform.position.x>14){
            if(black.GetComponent<Image>().color.a<1){
                black.GetComponent<Image>().color = new Color(0,0,0,black.GetComponent<Image>().color.a+FadeSpeed*Time.deltaTime);
            }else{
                FindObjectOfType<LevelManager>().LoadScene("Act 3");
                FindObjectOfType<MusicManager>().changeState("fadeOut",0.5f);
            }
        }
    }
    public void wrongAnswer(){
        interactable = puzzleDWrong.GetComponent<puzzleInteractable>();
                
        interactable.target1 = gameObject;
        interactable.target2 = gameObject;
        interactable.dialogueChoices = true;
        interactable.done = false;
        direction = interactable.direction;
        layerMode();
        // Random.Range with ints excludes the upper bound, so one of dialogue entries 0 to 3 is
        // picked.
        interactable.StartDialogue(Random.Range(0,4));
        // Set so checkIfWalking does not restart the dialogue while the clam stands still.
        interacted = true;
    }
    /// <summary>
    /// GridPuzzle passes 0 for 14 or 15 matching slots and 1 for 12 or 13.
    /// </summary>
    public void closeAnswer(int index){
        interactable = puzzleClose.GetComponent<puzzleInteractable>();
                
        interactable.target1 = gameObject;
        interactable.target2 = gameObject;
        interactable.dialogueChoices = true;
        interactable.done = false;
        direction = interactable.direction;
        layerMode();
        interactable.StartDialogue(index);
        interacted = true;
    }
    public void rightAnswer(){
        interactable = puzzleDWin.GetComponent<puzzleInteractable>();
                
        interactable.target1 = gameObject;
        interactable.target2 = gameObject;
        interactable.dialogueChoices = false;
        interactable.done = false;
        direction = interactable.direction;
        layerMode();
        interactable.Interact(interactable.monologue);
    }
    private void hidePuzzle(){
        for(int i=0;i<puzzle.Length;i++){
            puzzle[i].SetActive(false);
        }
    }
    private void goPuzzle(){
        for(int i=0;i<apartment.Length;i++){
            apartment[i].SetActive(false);
        }
        for(int i=0;i<puzzle.Length;i++){
            puzzle[i].SetActive(true);
        }
        // Removes the object tagged Popup when the puzzle view opens.
        Destroy(GameObject.FindGameObjectWithTag("Popup"));
    }
    private void goBack(){
        for(int i=0;i<apartment.Length;i++){
            // The object named Puzzle stays hidden on return.
            if(apartment[i].name!="Puzzle"){
                apartment[i].SetActive(true);
            }
        }
        for(int i=0;i<puzzle.Length;i++){
            puzzle[i].SetActive(false);
        }
    }
    /// <summary>
    /// z follows y so lower characters draw in front, and scale shrinks with height. For example, y
    /// -1 gives z 4 and scale 1.8 - 4/12 ≈ 1.47, while y 1 gives z 6 and scale 1.3.
    /// </summary>
    private void layerMode(){
        transform.position = new Vector3(transform.position.x,transform.position.y,transform.position.y+5);
        // Recomputed from positive values on each call, so the mirroring below never accumulates
        // across frames.
        transform.localScale = new Vector3((-transform.position.z/12)+1.8f,(-transform.position.z/12)+1.8f, transform.localScale.z);
        if(direction==1){
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }else{
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }
    private void checkIfWalking(){
        curPos = transform.position;
        // Stillness is exact equality with last frame's position. MoveTowards lands exactly on
        // Destination.x, which lets the arrival check below match.
        if(curPos==lastPos){
            walking=false;
            if(interactable!=null && !interacted){
                if(Destination.x==transform.position.x){
                    direction = interactable.direction;
                    if(!interactable.dialogueChoices){
                        interactable.Interact(interactable.monologue);
                        interacted = true;
                    }else{
                        interactable.StartDialogue(0);
                        interacted = true;
                    }
                }
            }
        }else{
            walking=true;
        }
        lastPos = curPos;
    }
    private void movePlayer(){
        if(Destination!=transform.position){
            float step = speed*Time.deltaTime;
            // Only x moves; y and z are taken from the current position, so clicks never change
            // the clam's height.
            transform.position = Vector3.MoveTowards(transform.position,new Vector3(Destination.x,transform.position.y,transform.position.z),step);
        }
    }
    private void cancelInteraction(){
        if(interactable!=null){
            interactable.cancelDia();
            interactable=null;
        }
    }
    /// <summary>
    /// Left click advances dialogue; right click picks a new target, but only when no interaction
    /// is pending.
    /// </summary>
    private void setDestination(){
        if(Input.GetMouseButtonDown(0)){
            //CLAM SAY SOMETHING
            if(interactable!=null){
                // Requires that no object tagged Button exists, so clicks wait while such objects
                // are present.
                if(!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length==0){
                    // Dialogue lines are matched by exact text, so editing a line in the dialogue
                    // data disables its trigger.
                    if(dMan.dText.text=="If I hurry down there right now, I’ll catch him red-handed!"){
                        // x 20 lies beyond the x 14 threshold in Update, so walking there starts
                        // the fade and the scene change.
                        Destination = new Vector3(20,transform.position.y,transform.position.z);
                        lookAtDestination();
                        cancelInteraction();
                    }
                    if(dMan.dText.text=="Whoah. I think that’s it. That’s it!"){
                        goBack();
                        GetComponent<SpriteRenderer>().enabled = true;
                    }
                    if(dMan.dText.text=="Anyway, I made a list of what I’ve figured out so far..."){
                        FindObjectOfType<GridPuzzle>().whatButton();
                    }
                    if(dMan.dText.text=="It’s the second one from the right."){
                        FindObjectOfType<GridPuzzle>().returnButton();
                        FindObjectOfType<GridPuzzle>().easierNote();
                    }
                    if(dMan.dText.text=="Alright, let’s give this a shot!"){
                        FindObjectOfType<GridPuzzle>().returnButton();
                    }
                    // With interactable cleared, the cancelInteraction calls below do nothing for
                    // this click.
                    if(dMan.dText.text=="...Alright, I guess now I should start figuring out who Loud Mouth really is."){
                        interactable = null;
                    }

                    // skipSentence is called for its effect on the dialogue; its result is not
                    // used.
                    if(dMan.skipSentence());

                    // Ends the interaction once the sentence has finished or the dialogue has
                    // closed, provided no Button objects are present.
                    if(dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length==0){
                        cancelInteraction();
                    }
                    if(!dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length==0){
                        cancelInteraction();
                    }
                }
            }
        }
        if(Input.GetMouseButtonDown(1) && interactable==null){
            // A zero-length ray at the cursor's world point returns the collider under the cursor.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length==0)
            {
                cancelInteraction();
                if(hit.collider.gameObject.tag=="ITEM" && interactable==null){
                    interactable = hit.collider.GetComponent<puzzleInteractable>();
                    interacted = false;

                    interactable.target1 = gameObject;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = false;
                    interactable.done = false;
                    Destination = interactable.targetPosition;
                    lookAtDestination();

                    resetEmotion();
                    anim.SetBool("Sitting",false);
                }

                if(hit.collider.gameObject.tag=="EXAMINE"){
                    // The Puzzle object opens the grid view at once instead of walking there,
                    // hides the clam's sprite and starts puzzleD1 at entry 0.
                    if(hit.collider.gameObject.name=="Puzzle"){
                        goPuzzle();
                        GetComponent<SpriteRenderer>().enabled = false;
                        

                        interactable = puzzleD1.GetComponent<puzzleInteractable>();
                        
                        interactable.target1 = gameObject;
                        interactable.target2 = gameObject;
                        interactable.dialogueChoices = true;
                        interactable.done = false;
                        direction = interactable.direction;
                        layerMode();
                        interactable.StartDialogue(0);
                        interacted = true;
                    }else{
                        // Other EXAMINE objects are handled like ITEM: a monologue after walking
                        // to targetPosition.
                        if(interactable==null){
                            interactable = hit.collider.GetComponent<puzzleInteractable>();
                            interacted = false;

                            interactable.target1 = gameObject;
                            interactable.target2 = gameObject;
                            interactable.dialogueChoices = false;
                            interactable.done = false;
                            Destination = interactable.targetPosition;
                            lookAtDestination();

                            resetEmotion();
                            anim.SetBool("Sitting",false);
                        }
                    }
                }

                if(hit.collider.gameObject.tag=="NPC" && interactable==null){
                    interactable = hit.collider.GetComponent<puzzleInteractable>();
                    interacted = false;

                    // For NPCs, target1 is the NPC itself and dialogue choices are enabled, unlike
                    // items, where both targets are the clam.
                    interactable.target1 = interactable.gameObject;
                    interactable.target2 = gameObject;
                    interactable.dialogueChoices = true;
                    interactable.done = false;
                    Destination = interactable.targetPosition;
                    lookAtDestination();

                    resetEmotion();
                    anim.SetBool("Sitting",false);
                }
            }
        }
    }
    private void resetEmotion(){
        Emotion = "Normal";
    }
    private void lookAtDestination(){
        // Equal x counts as facing left.
        if(Destination.x>transform.position.x){
            direction = 1;
        }else{
            direction = 0;
        }
    }
}
