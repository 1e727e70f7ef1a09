/*
 * Runs a sixteen-slot deduction grid of four rows of four (Who, Where, What, When). Each frame it
 * finds PostItNote objects sitting on a slot and records their names in listOfPositions.
 * submitButton then scores that list against correctPositions and tells puzzleClam whether the
 * answer is right, close or wrong. checkClosest lets a dragged note snap onto a nearby slot of its
 * row. The remaining methods toggle the buttons array and a hint Animator.
 */
using UnityEngine;

public class GridPuzzle : MonoBehaviour
{
    public GameObject[] Who;
    public GameObject[] Where;
    public GameObject[] What;
    public GameObject[] When;

    /// <summary>
    /// Gathered once in Start, so notes created later are not scanned.
    /// </summary>
    private PostItNote[] postIts;
    public Animator hints;
    public GameObject[] buttons;

    /// <summary>
    /// Indices 0-3 hold the Who row, 4-7 Where, 8-11 What and 12-15 When; an empty entry means no
    /// note sits on that slot.
    /// </summary>
    public string[] listOfPositions = new string[]{
        string.Empty, string.Empty, string.Empty, string.Empty,
        string.Empty, string.Empty, string.Empty, string.Empty,
        string.Empty, string.Empty, string.Empty, string.Empty,
        string.Empty, string.Empty, string.Empty, string.Empty
    };
    private string[] correctPositions = new string[]{
        "Patrov", "Vinnie", "Sheamus", "Loud Mouth",
        "Anemoneasy", "Beefy Reef", "Mama Bass", "Golden Boy",
        "ICY", "Dicey", "Spicy", "Pricey",
        "Dinner", "Evening", "Morning", "Lunch"
    };

    public float fadeSpeed = 1;
    void Start()
    {
        postIts = FindObjectsOfType<PostItNote>();
    }
    /// <summary>
    /// An unknown type returns the zero vector rather than the input position.
    /// </summary>
    public Vector3 checkClosest(Vector3 position, string type){
        switch(type){
            case "Who":
                return checkSpecificList(position,Who);
            case "Where":
                return checkSpecificList(position,Where);
            case "What":
                return checkSpecificList(position,What);
            case "When":
                return checkSpecificList(position,When);
            default:
                return new Vector3();
        }
    }
    /// <summary>
    /// Returns the first slot within 1 unit, else the position unchanged, so a drop far from every
    /// slot stays where it was.
    /// </summary>
    public Vector3 checkSpecificList(Vector3 position, GameObject[] list){
        for(int i=0;i<list.Length;i++){
            if(Vector3.Distance(list[i].transform.position,position)<1){
                return list[i].transform.position;
            }
        }
        return position;
    }
    private void checkPosition(GameObject[] list, string type){
        for(int i=0;i<list.Length;i++){
            bool found = false;
            for(int ii=0;ii<postIts.Length;ii++){
                // Unity's Vector3 equality tolerates only tiny differences, so a note counts only
                // when it sits exactly on the slot, as after snapping through checkClosest.
                if(postIts[ii].transform.position == list[i].transform.position){
                    // The note's own kind picks the row offset, while i comes from the slot list
                    // being scanned.
                    switch(postIts[ii].kind){
                        case "Who":
                            listOfPositions.SetValue(postIts[ii].name,i);
                            break;
                        case "Where":
                            listOfPositions.SetValue(postIts[ii].name,i+4);
                            break;
                        case "What":
                            listOfPositions.SetValue(postIts[ii].name,i+8);
                            break;
                        case "When":
                            listOfPositions.SetValue(postIts[ii].name,i+12);
                            break;
                    }
                    found = true;
                }
            }
            // Clears the slot in this list's own row, so a note dragged away stops counting.
            if(!found){
                switch(type){
                    case "Who":
                        listOfPositions.SetValue(string.Empty,i);
                        break;
                    case "Where":
                        listOfPositions.SetValue(string.Empty,i+4);
                        break;
                    case "What":
                        listOfPositions.SetValue(string.Empty,i+8);
                        break;
                    case "When":
                        listOfPositions.SetValue(string.Empty,i+12);
                        break;
                }
            }
        }
    }
    public void submitButton(){
        int correctAnswers = 0;
        for(int i=0;i<correctPositions.Length;i++){
            if(correctPositions[i]==listOfPositions[i]){
                correctAnswers+=1;
            }
        }

        // Tiering example: 16 matches gives rightAnswer, 15 gives closeAnswer(0), 13 gives
        // closeAnswer(1), and 11 or fewer gives wrongAnswer.
        if(correctAnswers==16){
            FindObjectOfType<puzzleClam>().rightAnswer();
        }else{
            if(correctAnswers>=14 && correctAnswers<16){
                FindObjectOfType<puzzleClam>().closeAnswer(0);
            }else{
                if(correctAnswers>=12 && correctAnswers<=13){
                    FindObjectOfType<puzzleClam>().closeAnswer(1);
                }else{
                    FindObjectOfType<puzzleClam>().wrongAnswer();
                }
            }
        }
    }
    public void hideButtons(){
        buttons[0].SetActive(false);
        buttons[1].SetActive(false);
        buttons[2].SetActive(false);
    }
    /// <summary>
    /// Same visibility as returnButton, but without changing the hints animator.
    /// </summary>
    public void showButtons(){
        buttons[0].SetActive(true);
        buttons[1].SetActive(false);
        buttons[2].SetActive(true);
    }
    /// <summary>
    /// Swaps buttons[4] for buttons[5]; puzzleClam calls this from its dialogue.
    /// </summary>
    public void easierNote(){
        buttons[4].SetActive(false);
        buttons[5].SetActive(true);
    }
    public void whatButton(){
        hints.SetBool("Out",true);
        buttons[0].SetActive(false);
        buttons[1].SetActive(true);
        buttons[2].SetActive(false);
    }
    public void returnButton(){
        hints.SetBool("Out",false);
        buttons[0].SetActive(true);
        buttons[1].SetActive(false);
        buttons[2].SetActive(true);
    }
    void Update()
    {
        // Fades buttons[3] as a black overlay toward at least half alpha while the hints are out,
        // and back to zero otherwise; at fadeSpeed 1 each fade takes about half a second.
        if(hints.GetBool("Out")){
            if(buttons[3].GetComponent<SpriteRenderer>().color.a<0.5f){
                buttons[3].GetComponent<SpriteRenderer>().color = new Color(0,0,0,buttons[3].GetComponent<SpriteRenderer>().color.a+(fadeSpeed*Time.deltaTime));
            }
        }else{
            if(buttons[3].GetComponent<SpriteRenderer>().color.a>0){
                buttons[3].GetComponent<SpriteRenderer>().color = new Color(0,0,0,buttons[3].GetComponent<SpriteRenderer>().color.a-(fadeSpeed*Time.deltaTime));
            }
        }
        // Rebuilt every frame, so listOfPositions always reflects the current note placement when
        // submitButton reads it.
        checkPosition(Who,"Who");
        checkPosition(Where,"Where");
        checkPosition(What,"What");
        checkPosition(When,"When");
    }
}
