/*
 * Shows the replay object once either health slider hits zero; resetHealth resets the robot
 * components on card7 and card10 and hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class healthReset : MonoBehaviour {
    public Slider[] healthSlider;
    public GameObject replay;
    public GameObject card7;
    public GameObject card10;

    // Use this for initialization
    void Start() {
        if (replay.activeSelf == true)
            replay.SetActive(false);
    }

    // Update is called once per frame
    void Update() {
        // Needs at least two sliders in the array and triggers on an exact value of zero.
        if (healthSlider[0].value == 0 || healthSlider[1].value == 0) {
            replay.SetActive(true);
        }
    }
    public void resetHealth()
    {
        card7.GetComponent<modularRobot>().reset();
        card10.GetComponent<titanRobot>().reset();
        replay.SetActive(false);
    }
}
