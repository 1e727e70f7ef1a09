/*
 * Controls the player character in an alley scene. Left clicks either advance the active dialogue
 * or set a walk target clamped to x between -6.1 and 13, and right clicks on tagged colliders
 * choose an interaction. The character moves only along x: walkUpAndDown derives y from a slope,
 * and layerMode turns y into depth and scale. checkIfWalking detects arrival at an interaction's
 * target and starts its monologue or dialogue. A scripted sequence runs by matching the displayed
 * dialogue text on each click and by cutsceneID, ending with the gangsters walking away and a
 * scene load.
 */
using UnityEngine;

public class BoxAlleyClam : MonoBehaviour {
 
 /// <summary>
 /// Only Destination.x is followed; y and z are rewritten elsewhere every frame. lastPos is the
 /// position seen by the previous checkIfWalking call.
 /// </summary>
 private Vector3 Destination, curPos, lastPos;
 private bool walking;
 private Animator anim;
[HideInInspector]
public BoxAlleyInteractable interactable;

/// <summary>
/// Set once the current interactable's monologue or dialogue has started, so standing at the target
/// does not start it again on the next frame.
/// </summary>
public bool interacted;
 private BoxAlleyManager dMan;
 private DrawerScript drawer;
 private Inventory inv;
public float speed = 4f; 

public GameObject Lindsey;
public GameObject black;
public AudioClip m;
public AudioClip gm;

/// <summary>
/// Scripted stage: the 'Sigh.' line sets 1; queuing the gangster dialogue sets 2; the 'Well, well'
/// line sets 4; arriving at the gangsters sets 5.
/// </summary>
public int cutsceneID;
public GameObject gangsters;
public GameObject overDialogue;
public GameObject gangsterStartDialogue;
public GameObject Vinnie;

public GameObject VinniesHand;

/// <summary>
/// While true, the gangsters are moved left each frame and both mouse buttons are ignored;
/// checkIfWalking clears it on arrival at an interaction.
/// </summary>
private bool walkAway;
/// <summary>
/// Makes the post-gangster monologue setup run only once.
/// </summary>
private bool done;

/// <summary>
/// Replaces the dialogue on the Lindsey object's interactable when the 'Sigh.' line is clicked.
/// </summary>
public Dialogue lindsey2;

[HideInInspector]
public int direction = 1;
public string Emotion = "Normal";



void Awake() { //The function that will always run when entering this scene
    this.Destination = this.transform.position;	//The clam begins where he is placed
    this.anim = this.GetComponent<Animator>(); //Create animator, to be used to play animations
    this.dMan = FindObjectOfType<BoxAlleyManager>();
    this.drawer = FindObjectOfType<DrawerScript>();
}

  // Update is called once per frame
  void Update(){
      // Each recognised Emotion sets its one animator flag and clears the other two; an
      // unrecognised string leaves the flags as they were.
      if(Emotion == "Normal"){ //Handles if clam is in normal status, other status. Update is called realtime, "so function which is needed to be updated.
      anim.SetBool("ClamAngry", false);
      anim.SetBool("ClamSad", false);
      anim.SetBool("ClamSchocked", false);
    }
    else if(Emotion == "Angry"){ //Else if the status in this example is Angry, bool is true, and it will trigger Boolean, which will play the Angry animation
      anim.SetBool("ClamAngry", true);
      anim.SetBool("ClamSad", false);
      anim.SetBool("ClamSchocked", false);
    }
    else if(Emotion == "Sad"){
      anim.SetBool("ClamAngry", false);
      anim.SetBool("ClamSad", true);
      anim.SetBool("ClamSchocked", false);
    }
    else if(Emotion == "Shocked"){
      anim.SetBool("ClamAngry", false);
      anim.SetBool("ClamSad", false);
      anim.SetBool("ClamSchocked", true);
    }

    anim.SetBool("Walking", walking); //These are animator settings bool is just a true/false, transform position and animator needs true or false to play animation
    anim.SetBool("Talking", dMan.talking);

    movePlayer();
    setDestination();
    checkIfWalking();
    // layerMode runs before walkUpAndDown, so the depth and scale it computes use the y from
    // before this frame's slope correction.
    layerMode();
    

    
    walkUpAndDown();

    if(walkAway){
        if(gangsters.transform.position.x > -20){
            gangsters.GetComponent<BoxAlleyInteractable>().anim.SetBool("Walking", true);
            gangsters.GetComponent<BoxAlleyInteractable>().anim.Play("GangstersWalk");
            VinniesHand.GetComponent<SpriteRenderer>().enabled = false;
            // MoveTowards always aims 10 units further left, so the gangsters never stop early;
            // they move at 1 unit per second until their x is no longer above -20.
            gangsters.transform.position = Vector3.MoveTowards(gangsters.transform.position, new Vector3(gangsters.transform.position.x - 10, gangsters.transform.position.y, gangsters.transform.position.z), 1f * Time.deltaTime);
        }
    }

    // Once the gangsters pass x = -12, a monologue from overDialogue is queued with the clam as
    // both targets; checkIfWalking plays it on arrival.
    if(gangsters.transform.position.x < -12 && !done){
            interactable = overDialogue.GetComponent<BoxAlleyInteractable>();
            interacted = false;
            interactable.target1 = this.gameObject;
            interactable.target2 = this.gameObject;
            interactable.dialogueChoices = false;
            interactable.done = false;
            Destination = interactable.targetPosition;
            lookAtDestination();
            resetEmotion();
            done = true;
        }

    // In stage 1, walking left past x = 6.1 queues the choice dialogue with Vinnie, switches the
    // music clip to gm, and moves to stage 2 so this block runs once.
    if(this.transform.position.x < 6.1 && cutsceneID == 1){
            interactable = gangsterStartDialogue.GetComponent<BoxAlleyInteractable>();
            interacted = false;
            interactable.target1 = Vinnie;
            interactable.target2 = this.gameObject;
            interactable.dialogueChoices = true;
            interactable.done = false;
            Destination = interactable.targetPosition;
            lookAtDestination();
            resetEmotion();

            cutsceneID = 2;
            FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = gm;
            FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
        }
    // Stage 4 re-queues the gangsters' dialogue every frame, resetting interacted, until arrival
    // in checkIfWalking moves the stage to 5.
    if(cutsceneID == 4){
            interactable = gangsters.GetComponent<BoxAlleyInteractable>();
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

  void walkUpAndDown(){
    // Between x = -6.1 and 1.5 the clam follows a downward slope: y = -1.43 - 0.5 * (x + 6.1) /
    // 1.5, so x = -6.1 gives -1.43, x = 0 gives about -3.46, and x = 1.5 gives about -3.96.
    // Outside that range y is left alone.
    if(this.transform.position.x > -6.1){
        if(this.transform.position.x < 1.5){
        float VectorY = -1.43f + ((this.transform.position.x +6.1f)/1.5f)*(-0.5f);
        this.transform.position = new Vector3(this.transform.position.x, VectorY, this.transform.position.z);
        }
    }
  }

  /// <summary>
  /// Setting z = y + 5 gives the draw depth, and scale = 1.7 - z/8; at y = -3.46, z is 1.54 and the
  /// scale is about 1.51.
  /// </summary>
  void layerMode(){
     //LAYER MODE
  //Create the visual depth, "z". Z is the thing, that changes the "sorting layer"
    transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5f);

    //Create effect of seeing this scene from above.
    transform.localScale = new Vector3(-transform.position.z/8 + 1.7f, -transform.position.z/8 + 1.7f, transform.localScale.z);
    // The scale is rebuilt from z before this flip, so repeated calls never compound the sign.
    if(direction == 1){         
        transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }
    else{
          transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }
}
    /// <summary>
    /// walking is true only when the position changed since the previous check; a stationary frame
    /// is also where arrival at an interaction is detected.
    /// </summary>
    void checkIfWalking(){
    curPos = transform.position;
    if (curPos == lastPos){
        walking = false;
        
        //When last time we checked it and the curPos remain the same we ened to stop walking because PLayer has reached his destination.
        
        
        if(interactable != null && !interacted){
            // Arrival means Destination.x equals the x of the child TextPoint's position, not the
            // clam's own x.
            if(Destination.x == this.GetComponentInChildren<TextPoint>().transform.position.x){
            direction = interactable.direction;
            // Items and examine targets play a single monologue, while NPCs and scripted choice
            // scenes start dialogue at entry 0; both branches clear walkAway and move stage 4 to
            // 5.
            if(!interactable.dialogueChoices){
                walkAway = false;
                if(cutsceneID == 4){
                        cutsceneID = 5;
                    }
                interactable.Interact(interactable.monologue);
                interacted = true;
                
            }
            else {
                
                walkAway = false;
                if(cutsceneID == 4){
                        cutsceneID = 5;
                    }
                interactable.StartDialogue(0);
                interacted = true;
                
            }
            }
        }
    }
    else {
        walking = true;
    }
    lastPos = curPos;
}
  /// <summary>
  /// Moves only along x at speed units per second; at speed 4 and 60 frames per second, each step
  /// is about 0.067.
  /// </summary>
  private void movePlayer(){
      float step = speed * Time.deltaTime;

     if(Destination.x != this.transform.position.x){
        this.transform.position = Vector3.MoveTowards(this.transform.position, new Vector3(Destination.x, this.transform.position.y, this.transform.position.z), step);
    }

  }


  void cancelInteraction(){
    if(interactable != null){
      interactable.cancelDia();
      interactable = null;
      

    }
  }

   private void setDestination(){

    if(Input.GetMouseButtonDown(0)){

         //GET COORDINATES OF MOUSE
      Vector3 mouseCoord = Input.mousePosition;
      // Gives ScreenToWorldPoint a point 10 units in front of the camera.
      mouseCoord.z = 10;

      //IF THE CLAM CAN MOVE
    if(!walking && dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0 && !walkAway){
        //CONTINUE DIALOG
        if(dMan.dText.text == "HAVE A WONDERFUL DAY!"){
            // These text checks run before skipSentence, so each reacts to the line shown when the
            // click lands.
            Lindsey.GetComponent<BoxAlleyInteractable>().anim.SetBool("Down", true);
        }
         if(dMan.dText.text == "Take care, Lindsey. I hope you get better soon."){
            Lindsey.GetComponent<BoxAlleyInteractable>().anim.SetBool("Down", false);
        }
        
        if(dMan.dText.text == "You too!"){
            Lindsey.GetComponent<BoxAlleyInteractable>().anim.SetBool("Down", true);
        }

        if(dMan.dText.text == "You'll be alright."){
            Lindsey.GetComponent<BoxAlleyInteractable>().anim.SetBool("Down", false);
        }

         if(dMan.dText.text == "EVERYTHING IS FINE! LET'S DROP THIS!"){
            Lindsey.GetComponent<BoxAlleyInteractable>().anim.SetBool("Down", true);
        }

        if(dMan.dText.text == "They should!"){
            // Stops the music and shows the black overlay; the next matched line hides it and
            // plays clip m.
            FindObjectOfType<MusicManager>().stopMusic();
            black.GetComponent<SpriteRenderer>().enabled = true;
        }

        if(dMan.dText.text == "The Clam Man was developed by a multicultural team of various faiths and beliefs, and the views and opinions expressed by any characters in game do not necessarily state or reflect those of the studio or its management. We would like to make it clear that we do not condone or encourage any activities relish- and toast-related. That is just vile."){
            FindObjectOfType<MusicManager>().GetComponent<AudioSource>().clip = m;
            FindObjectOfType<MusicManager>().GetComponent<AudioSource>().Play();
            black.GetComponent<SpriteRenderer>().enabled = false;
        }

        if(dMan.dText.text == "Sigh."){
            // Reveals the gangsters and Vinnie's hand, swaps the Lindsey object's dialogue, and
            // arms stage 1.
            gangsters.GetComponent<SpriteRenderer>().enabled = true;
            VinniesHand.GetComponent<SpriteRenderer>().enabled = true;
            Lindsey.GetComponent<BoxAlleyInteractable>().d = lindsey2;
            cutsceneID = 1;
        }

        if(dMan.dText.text == "Well, well. This is a bit of a surprise, isn't it?"){
            // Closes the current dialogue so that stage 4 in Update can queue the gangsters'
            // dialogue.
            cancelInteraction();
            cutsceneID = 4;
            
        }

        if(dMan.dText.text == "Maybe even planned?"){
            FindObjectOfType<MusicManager>().stopMusic();
        }
        
        if(dMan.dText.text == "See you around, chowderboy."){
            walkAway = true;
        }
        if(dMan.dText.text == "…Chowderboy?"){
            FindObjectOfType<LevelManager>().LoadScene("Act 2 Opening Screen");
        }
        // Advances the dialogue. Afterwards the interaction closes if the sentence is finished or
        // the dialogue is no longer active, but only while no Button-tagged choice objects exist.
        if(!dMan.skipSentence()){
          
        }

        if(dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0){
          cancelInteraction();
        }
        if(!dMan.dialogueActive && GameObject.FindGameObjectsWithTag("Button").Length == 0){
          cancelInteraction();
        }
        
      }

      else if(GameObject.FindGameObjectsWithTag("Button").Length == 0 && !drawer._IdleDown){
        if(Camera.main.ScreenToWorldPoint(mouseCoord).y < drawer.transform.position.y - 2.9 && !walkAway && cutsceneID != 4){
            if(Camera.main.ScreenToWorldPoint(mouseCoord).x >= 13){
                Destination = new Vector3(13, this.transform.position.y, this.transform.position.z);
            }
            else if(Camera.main.ScreenToWorldPoint(mouseCoord).x <= -6.1){
                Destination = new Vector3(-6.1f, this.transform.position.y, this.transform.position.z);
            }
            else{
                Destination = new Vector3(Camera.main.ScreenToWorldPoint(mouseCoord).x, this.transform.position.y, this.transform.position.z);
            }
            lookAtDestination();
            resetEmotion();
            // Starting a walk resets the emotion, clears the sitting pose, and closes any open
            // interaction.
            anim.SetBool("Sitting", false);
        cancelInteraction();
        }
      }
    }

    // Right clicks pick an interaction only when none is open and the gangsters are not leaving.
    if(Input.GetMouseButtonDown(1) && interactable == null && !walkAway){
var mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        
        // A ray with zero direction tests which 2D collider lies under the cursor point.
        RaycastHit2D hit = Physics2D.Raycast(mousePos, Vector2.zero);
        

        if (hit.collider != null && GameObject.FindGameObjectsWithTag("Button").Length == 0)
        {
            cancelInteraction();
            // Stops any walk in place before the collider's tag chooses the new target.
            Destination = this.transform.position;
            // Uses the clam's own interactable to play the clicked item's monologue at once,
            // without walking, then toggles the drawer, removes the popup, and returns.
            if(hit.collider.gameObject.tag == "ITEM IN DRAWER"){
                if(interactable == null){
                interactable = this.GetComponent<BoxAlleyInteractable>();
                interacted = false;
                interactable.target1 = this.gameObject;
                interactable.target2 = this.gameObject;
                interactable.dialogueChoices = false;
                interactable.done = false;
                interactable.Interact(hit.collider.GetComponent<Interactable>().monologue);
                interacted = true;
                    drawer.CloseOrOpen();
                    interactable.destroyPopup();
                    return;
            }

            }

            // Items and examine targets queue a monologue with the clam as both targets; it plays
            // when checkIfWalking sees arrival at the target position.
            if(hit.collider.gameObject.tag == "ITEM"){
                if(interactable == null){
                interactable = hit.collider.GetComponent<BoxAlleyInteractable>();
                interacted = false;
                interactable.target1 = this.gameObject;
                interactable.target2 = this.gameObject;
                interactable.dialogueChoices = false;
                interactable.done = false;
                Destination = interactable.targetPosition;
                lookAtDestination();
                resetEmotion();
            }
            //GO TO DESTINATION AND HAVE AN INTERACTION

            }
            if(hit.collider.gameObject.tag == "EXAMINE"){
                if(interactable == null){
                interactable = hit.collider.GetComponent<BoxAlleyInteractable>();
                interacted = false;
                interactable.target1 = this.gameObject;
                interactable.target2 = this.gameObject;
                interactable.dialogueChoices = false;
                interactable.done = false;
                Destination = interactable.targetPosition;
                lookAtDestination();
                resetEmotion();

            }
            //GO TO DESTINATION AND HAVE AN INTERACTION

            }

             // NPCs are their own first target and use choice dialogue, which starts at entry 0 on
             // arrival.
             if(hit.collider.gameObject.tag == "NPC"){
                if(interactable == null){
                interactable = hit.collider.GetComponent<BoxAlleyInteractable>();
                interacted = false;
                interactable.target1 = interactable.gameObject;
                interactable.target2 = this.gameObject;
                interactable.dialogueChoices = true;
                interactable.done = false;
                Destination = interactable.targetPosition;
                lookAtDestination();
                resetEmotion();


            }
            //GO TO DESTINATION AND HAVE AN INTERACTION

            }

        }
      
    }
  }

   void resetEmotion(){
    Emotion = "Normal";
  }
 


  
 
 /// <summary>
 /// Compares the target x with the current x only, so a destination at the same x counts as facing
 /// left.
 /// </summary>
 void lookAtDestination(){
    if(Destination.x > this.transform.position.x){
      direction = 1;
      
    }
    else{
      direction = 0;
      
    }
 }

 
}
