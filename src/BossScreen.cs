/*
 * Runs a boss-scene character that needs no player input to begin: on its first frame it opens a
 * choice dialogue with the Boss object and walks toward x = -2.63. Once that dialogue reports
 * done, the character walks left to x = -12 while a black sprite fades in, and then the
 * FullCutscene scene loads. Each frame, Update syncs the animator flags, moves the character along
 * x, handles left clicks that advance dialogue, records whether it moved, and recomputes depth and
 * scale. A non-null interactable marks an open dialogue, and cancelInteraction is where this class
 * sets it back to null.
 */
using UnityEngine;

public class BossScreen : MonoBehaviour {
 
 /// <summary>
 /// movePlayer follows only Destination.x. lastPos holds the position seen by the previous
 /// checkIfWalking call.
 /// </summary>
 private Vector3 Destination, curPos, lastPos;
 private bool walking;
 private Animator anim;
[HideInInspector]
public BossInteractable interactable;

public bool interacted;
 private BossManager dMan;
 private DrawerScript drawer;
public float speed = 4f; 
public GameObject Boss;
/// <summary>
/// Stays false until the first Update opens the boss dialogue, so that setup runs only once.
/// </summary>
private bool entranced;
public GameObject black;

/// <summary>
/// A value of 1 makes layerMode mirror the sprite with a negative x scale; lookAtDestination sets 1
/// when the target lies to the right.
/// </summary>
private int direction = 1;
public string Emotion = "Normal";



void Awake() { //The function that will always run when entering this scene
    this.Destination = this.transform.position;	//The clam begins where he is placed
    this.anim = this.GetComponent<Animator>(); //Create animator, to be used to play animations
    this.dMan = FindObjectOfType<BossManager>();
    this.drawer = FindObjectOfType<DrawerScript>();
}

  // Update is called once per frame
  void Update(){
      anim.SetBool("Walking", walking);
      anim.SetBool("Talking", dMan.talking);

    movePlayer();
    setDestination();
    checkIfWalking();
    layerMode();

    if(dMan.IsSentenceDone() && interactable != null && !interactable.dialogueChoices){
        // A plain dialogue with no choices ends only after its sentence is finished and the
        // character has reached its target x.
        if(Destination.x == this.transform.position.x){
            cancelInteraction();
        }
    }
    // A finished choice dialogue closes the interaction and starts the walk off screen.
    if(interactable != null && interactable.dialogueChoices && interactable.done){
    if(Destination.x == this.transform.position.x){
            cancelInteraction();
            nextScene();
        }
    }

        if(!entranced){
            interactable = Boss.GetComponent<BossInteractable>();
            interactable.target1 = Boss;
            interactable.target2 = this.gameObject;
            interactable.dialogueChoices = true;
            interactable.done = false;
            direction = interactable.direction;
            layerMode();

            interactable.StartDialogue(0);
            entranced = true;
            Destination = new Vector3(-2.63f, -4.77f);
        }
        // Past x = -11 the black sprite's alpha rises by 0.005 each frame; starting from 0, it
        // passes 1 after about 200 frames and the next scene loads.
        if(this.transform.position.x <= -11){
            if(black.GetComponent<SpriteRenderer>().color.a > 1){
            FindObjectOfType<LevelManager>().LoadScene("FullCutscene");


            }
            black.GetComponent<SpriteRenderer>().color = new Color(0,0,0, 0.005f + black.GetComponent<SpriteRenderer>().color.a);
        }
}
/// <summary>
/// Setting z = y + 5 gives the draw depth, and scale = 2.1 - z/12 shrinks sprites standing higher;
/// at y = -4.77, z is 0.23 and the scale is about 2.08.
/// </summary>
void layerMode(){
     //LAYER MODE
  //Create the visual depth, "z". Z is the thing, that changes the "sorting layer"
    transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y + 5f);

    //Create effect of seeing this scene from above.
    transform.localScale = new Vector3(-transform.position.z/12 + 2.1f, -transform.position.z/12 + 2.1f, transform.localScale.z);
    // The scale is rebuilt from z before this flip, so repeated calls never compound the sign.
    if(direction == 1){         
        transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }
    else{
          transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }
}
    /// <summary>
    /// walking is true only when the position changed since the previous frame's check.
    /// </summary>
    void checkIfWalking(){
    curPos = transform.position;
    if (curPos == lastPos){
        walking = false;
        
    }
    else {
        walking = true;
    }
    lastPos = curPos;
}
  private void movePlayer(){
      float step = speed * Time.deltaTime;

     if(Destination!= this.transform.position){
        this.transform.position = Vector3.MoveTowards(this.transform.position, new Vector3(Destination.x, this.transform.position.y, this.transform.position.z), step);
    }

  }

  void cancelInteraction(){
    if(interactable != null){
      interactable.cancelDia();
      interactable = null;
      

    }
  }

  /// <summary>
  /// Direction 0 leaves the scale unflipped while the character heads left toward x = -12, and the
  /// music fades out.
  /// </summary>
  private void nextScene(){
            Destination = new Vector3(-12, transform.position.y);
            direction = 0;
            layerMode();
            FindObjectOfType<MusicManager>().changeState("fadeOut", 0.1f);

  }
   private void setDestination(){
   
    // A left click while a dialogue is open and no Button-tagged objects exist advances the
    // sentence; if that finishes it, the character leaves the scene.
    if (Input.GetMouseButtonDown(0)){
      

         //GET COORDINATES OF MOUSE
      Vector3 mouseCoord = Input.mousePosition;
      mouseCoord.z = 10;

      //IF THE CLAM CAN MOVE
    if(!walking && interactable != null && GameObject.FindGameObjectsWithTag("Button").Length == 0){
        //CONTINUE DIALOG
        if(!dMan.skipSentence()){
          
        }

        if(dMan.IsSentenceDone() && GameObject.FindGameObjectsWithTag("Button").Length == 0){
          cancelInteraction();
          nextScene();
        }
      }
    }
  }

    


  void resetEmotion(){
    Emotion = "Normal";
  }
 


  
 void lookAtDestination(){
    if(Destination.x > this.transform.position.x){
      direction = 1;
      
    }
    else{
      direction = 0;
      
    }
 }

 
}
