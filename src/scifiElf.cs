/*
 * Controls an augmented-reality fighter shown on a Vuforia image target. The tracking callback
 * sets targetFound. Update runs a one-time appearance step, then either an idle branch or a fight
 * branch. In the idle branch the character faces the camera and answers taps with a clip, a sound
 * and a short buff effect. In the fight branch it trades random damage with the other slot's
 * health bar until one bar empties. Collisions with "card" objects switch between the branches,
 * and losing tracking destroys the cast effects and resets the per-appearance state so the next
 * detection starts over.
 */
using UnityEngine;
using Vuforia;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine.UI;

public class scifiElf : MonoBehaviour, ITrackableEventHandler
{
    public GameObject TargetUserCamera;
    public GameObject lookat;
    public GameObject trackerNumberCheck;
    public Slider[] healthSlider;
    public Image[] Image;
    public GameObject[] ImageSlider;
    public Sprite sprite;
    /// <summary>
    /// The slot index, 0 or 1, is chosen on each appearance: 0 if Image[0] has no sprite, otherwise
    /// 1.
    /// </summary>
    private int no;
    /// <summary>
    /// death is set when the own bar, healthSlider[no], reaches 0. deathOnce lets the death clip
    /// start only once, and both clear on idle or on tracking loss.
    /// </summary>
    private bool death;
    private bool deathOnce;
    public GameObject info;
    public GameObject imageTarget;
    private TrackableBehaviour mTrackableBehaviour;
    public GameObject content;
    public GameObject appearanceEffect;
    public GameObject groundEffect;
    /// <summary>
    /// This effect is spawned at the character on every tap and destroyed after 1 s.
    /// </summary>
    public GameObject touchBuff;
    public GameObject[] holdCastEffect;
    public GameObject[] holdCastPosition;
    /// <summary>
    /// The hold-cast effects are created on the first frame of a fight clip and then reused until
    /// tracking is lost, when they are destroyed.
    /// </summary>
    private GameObject Cast;
    private GameObject Cast2;
    /// <summary>
    /// While this ground effect from the latest card contact still exists, a new contact spawns
    /// none.
    /// </summary>
    private GameObject fightEffect;
    public AudioClip startSound;

    public int minDamage = 1;
    public int maxDamage = 5;
    public int Health;
    public int damage = 10;
    private bool idle = true;
    public float delay = 0.5f;

    float dist, distThreshold;
    private bool targetFound = false;
    /// <summary>
    /// The next tap clip index cycles from 1 up to TouchAnimation.Length - 1, because index 0 is
    /// the idle loop.
    /// </summary>
    private int n = 1;
    bool touch;
    bool mdl;

    /// <summary>
    /// The next fight clip index cycles from 1 up to FightAnimation.Length - 1, because index 0 is
    /// the death clip.
    /// </summary>
    private int i = 1;

    public AnimationClip[] TouchAnimation;
    public AnimationClip[] FightAnimation;
    private int TouchAnimeAmount;
    private int FightAnimeAmount;

    AudioSource sound;
    public AudioClip[] animationSound;
    public AudioClip[] castSound;

    /// <summary>
    /// This stays true until the appearance step has run for the current detection.
    /// </summary>
    bool once = true;

    /// <summary>
    /// Registers for tracking callbacks only if the image target has a TrackableBehaviour, caches
    /// the clip counts and audio source, and hides content until TimeDelay shows it. The target
    /// rotation is zeroed once here.
    /// </summary>
    void Start()
    {
        mTrackableBehaviour = imageTarget.GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }

        TouchAnimeAmount = TouchAnimation.Length;
        FightAnimeAmount = FightAnimation.Length;

        sound = GetComponent<AudioSource>();

        content.SetActive(false);
        imageTarget.transform.eulerAngles = new Vector3(0,0,0);
    }

    void Update()
    {
        if(targetFound)
        {
            if(once)
            {
                // Claims slot 0 if it is free, else slot 1. For example, if another character
                // already shows its sprite in Image[0], this one gets no = 1.
                if(Image[0].sprite == null)
                {
                    no = 0;
                    Image[no].sprite = sprite;
                }
                else
                {
                    no = 1;
                    Image[no].sprite = sprite;
                }
                
                info.SetActive(true);
                // The effect lives for delay seconds. TimeDelay shows content after the same delay
                // if tracking still holds then.
                GameObject appear = Instantiate(appearanceEffect, this.gameObject.transform.position, appearanceEffect.transform.rotation);
                StartCoroutine(TimeDelay(delay));
                Destroy(appear, delay);
                content.GetComponent<Animation>().Play(TouchAnimation[0].name);
                sound.clip = startSound;
                sound.Play();
                
                once = false;
            }

            // Hidden every frame here and shown again by the fight branch in the same frame, so
            // the bar only stays off while idle.
            if(ImageSlider[no].activeSelf)
            {
                ImageSlider[no].SetActive(false);
            }

            if(idle)
            {
                // Keeps only the yaw of the look rotation so the character stays upright while
                // turning to the camera.
                Vector3 dir = TargetUserCamera.transform.position - content.transform.position;
                Quaternion lookAtRotation = Quaternion.LookRotation(dir);
                content.transform.eulerAngles = new Vector3(0, lookAtRotation.eulerAngles.y, 0);

                if (death)
                {
                    death = false;
                }
                if(deathOnce)
                {
                    deathOnce = false;
                }

                // A release counts as a tap on the character only when the ray from the pointer
                // hits a collider named like content.
                touch = Input.GetMouseButtonUp(0);
                if (touch)
                {
                    RaycastHit hit;
                    bool isHit = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit);
                    if (isHit)
                    {
                       if (hit.collider.name == content.name)
                       {
                           Debug.Log("TOUCHED");
                           mdl = true;
                       }
                    }
                }
            
                // Without a tap, the idle clip restarts whenever nothing plays, so a finished tap
                // clip falls back to idle.
                if (!mdl)
                {
                    if (!content.GetComponent<Animation>().isPlaying) content.GetComponent<Animation>().Play(TouchAnimation[0].name);
                }
                if (mdl)
                {
                    mdl = false;
                    Debug.Log("Amount:" + TouchAnimeAmount);
                    // For example, with four touch clips, taps play clips 1, 2, 3 and then 1
                    // again, each with animationSound[n - 1].
                    content.GetComponent<Animation>().Play(TouchAnimation[n].name);
                    Destroy(Instantiate(touchBuff, this.gameObject.transform.position, touchBuff.transform.rotation), 1f);
                    modelSound(n);
                    n++;
                    if (n == TouchAnimeAmount)
                    {
                        n = 1;
                    }
                }
                // While idle, a cast effect is hidden once its clip is not playing.
                if (!content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name))
                {
                    if (Cast != null && Cast.activeSelf)
                    {
                        Cast.SetActive(false);
                    }
                }
                if (!content.GetComponent<Animation>().IsPlaying(FightAnimation[2].name))
                {
                    if (Cast2 != null && Cast2.activeSelf)
                    {
                        Cast2.SetActive(false);
                    }
                }
            }
            // The fight branch is entered after a card collision sets idle to false.
            if(!idle)
            {
                if(no == 0)
                {
                    if(ImageSlider[no].activeSelf != true)
                    {
                        ImageSlider[no].SetActive(true);
                    }
                }
                if(no == 1)
                {
                    if(ImageSlider[no].activeSelf != true)
                    {
                        ImageSlider[no].SetActive(true);
                    }
                }
                if(info.activeSelf)
                {
                    info.SetActive(false);
                }

                // A new attack starts only after the previous clip ends, so there is one hit per
                // clip, and only while neither bar is empty. Fight clips cycle from 1, since clip 0
                // is the death clip.
                if (!content.GetComponent<Animation>().isPlaying && !death && healthSlider[0].value != 0 && healthSlider[1].value != 0)
                {
                    content.GetComponent<Animation>().Play(FightAnimation[i].name);
                    castingSound(i);
                    i++;
                    if (i == FightAnimeAmount)
                    {
                        i = 1;
                    }

                    // Random.Range with ints excludes the maximum, so the defaults give damage
                    // from 1 to 4. Slot 1 lowers bar 0 and slot 0 lowers bar 1, so each character
                    // hits the other slot's bar.
                    damage = Random.Range(minDamage, maxDamage);
                    if (no == 1)
                    {
                        healthSlider[0].value = healthSlider[0].value - damage;

                        // Slider clamps its value to its range, so with a minimum of 0 an
                        // overshooting hit still leaves exactly 0. This check and the attack guard
                        // depend on that.
                        if (healthSlider[0].value == 0)
                        {
                            content.GetComponent<Animation>().Stop();
                        }
                    }

                    if (no == 0)
                    {
                        healthSlider[1].value = healthSlider[1].value - damage;

                        if (healthSlider[1].value == 0)
                        {
                            content.GetComponent<Animation>().Stop();
                        }
                    }

                    Debug.Log(healthSlider[1].value + " ** " + healthSlider[0].value);
                }
                // Defeat is judged on the own bar, which the other character lowers. The current
                // clip is stopped so the death clip can start below.
                if(!death)
                {
                    if (healthSlider[no].value == 0)
                    {
                        content.GetComponent<Animation>().Stop();
                        death = true;
                    }
                }
                // deathOnce stops the death clip from restarting each frame.
                if (death && !deathOnce)
                {
                    Debug.Log("Sci-Fi-Elf DEATH");
                    content.GetComponent<Animation>().Play(FightAnimation[0].name);
                    deathOnce = true;
                }

                // Both cast effects are shown and moved to their hold points whenever any clip
                // plays, including the death clip. When nothing plays, they keep their last state.
                if (content.GetComponent<Animation>().isPlaying)
                {
                    if (Cast == null)
                    {
                        Cast = Instantiate(holdCastEffect[0], holdCastPosition[0].transform.position, holdCastPosition[0].transform.rotation);
                    }
                    if (Cast != null)
                    {
                        if (Cast.activeSelf != true)
                        {
                            Cast.SetActive(true);
                        }
                        Cast.transform.position = holdCastPosition[0].transform.position;
                    }

                    if (Cast2 == null)
                    {
                        Cast2 = Instantiate(holdCastEffect[1], holdCastPosition[1].transform.position, holdCastPosition[1].transform.rotation);
                    }
                    if (Cast2 != null)
                    {
                        if (Cast2.activeSelf != true)
                        {
                            Cast2.SetActive(true);
                        }
                        Cast2.transform.position = holdCastPosition[1].transform.position;
                    }
                }
            }

            // With only one image target counted there is no opponent, so each such frame zeroes
            // the target rotation and returns to idle.
            if(trackerNumberCheck.GetComponent<TargetAmount>().numImageTargets == 1)
            {
                imageTarget.transform.eulerAngles = new Vector3(0,0,0);
                idle = true;
            }
        }
        else
        {
            // This runs once per loss, since once is set back to true. It frees the sprite slot,
            // clears the fight flags, hides the UI and content, and lets the next detection replay
            // the appearance step.
            if(!targetFound && !once)
            {
                // Destroy is deferred to the end of the frame, so the checks below still see these
                // objects. Afterwards they compare equal to null, and the next fight instantiates
                // new ones.
                if (Cast != null)
                {
                    Destroy(Cast);
                }
                if (Cast2 != null)
                {
                    Destroy(Cast2);
                }

                Image[no].sprite = null;
                ImageSlider[no].SetActive(false);
                death = false;
                deathOnce = false;
                info.SetActive(false);
                once = true;
                idle = true;

                if (Cast != null && Cast.activeSelf)
                {
                    Cast.SetActive(false);
                }
                if (Cast2 != null && Cast2.activeSelf)
                {
                    Cast2.SetActive(false);
                }

                content.GetComponent<Animation>().Stop();
                // Physics is handed back to the body, as in OnCollisionExit.
                this.gameObject.GetComponent<Rigidbody>().isKinematic = false;
                content.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Contact with a "card" object starts a fight. idle turns off, and the clip stops so the fight
    /// branch can begin its first attack. The body becomes kinematic so physics no longer moves it,
    /// and a ground effect lasting 0.75 s appears.
    /// </summary>
    private void OnCollisionEnter(Collision info)
    {
        Debug.Log("Detected collision between " + this.gameObject.name + " and name: " + info.collider.name + " and tag: " + info.collider.tag);
        if(info.transform.tag == "card")
        {
            if(idle == true)
            {
                idle = false;
            }
            content.GetComponent<Animation>().Stop();
            this.gameObject.GetComponent<Rigidbody>().isKinematic = true;
            content.transform.LookAt(info.transform);
            if (fightEffect == null)
            {
                fightEffect = Instantiate(groundEffect, content.transform.position, groundEffect.transform.rotation);
                Destroy(fightEffect, 0.75f);
            }
        }
    }

    /// <summary>
    /// Keeps facing the card on each frame of contact and parents the ground effect to content so
    /// it follows the character until destroyed.
    /// </summary>
    private void OnCollisionStay(Collision info)
    {
        if(info.transform.tag == "card")
        {
            content.transform.LookAt(info.transform);
            if (fightEffect != null)
            {
                fightEffect.transform.parent = content.transform;
            }
        }
    }

    /// <summary>
    /// Ending contact returns to idle, faces lookat, and refills only the own bar to 100 for the
    /// next fight.
    /// </summary>
    private void OnCollisionExit(Collision info)
    {
        if(info.transform.tag == "card")
        {
            content.GetComponent<Animation>().Stop();
            if(idle != true)
            {
                idle = true;
            }
            content.transform.LookAt(lookat.transform);
            this.gameObject.GetComponent<Rigidbody>().isKinematic = false;
            healthSlider[no].value = 100;
        }
    }
    
    /// <summary>
    /// Shows content only if tracking still holds after the wait.
    /// </summary>
    IEnumerator TimeDelay(float time)
    {
        yield return new WaitForSeconds(time);
        content.SetActive(targetFound);
    }

    /// <summary>
    /// After the wait, shows Cast regardless of which clip is playing.
    /// </summary>
    IEnumerator TimeDelayCast (float time)
    {
        yield return new WaitForSeconds(time);
        Cast.SetActive(true);
    }

    /// <summary>
    /// After the wait, plays animationSound[3] through modelSound(4).
    /// </summary>
    IEnumerator TimeDelaySound(float time)
    {
        yield return new WaitForSeconds(time);
        modelSound(4);
    }

    /// <summary>
    /// s is 1-based, so touch clip n maps to animationSound[n - 1].
    /// </summary>
    void modelSound(int s)
    {
        sound.clip = animationSound[s - 1];
        sound.Play();
    }

    /// <summary>
    /// This uses the same 1-based mapping for fight clips. A null entry leaves the audio source
    /// unchanged.
    /// </summary>
    void castingSound(int s)
    {
        if(castSound[s-1] != null)
        {
            sound.clip = castSound[s-1];
            sound.Play();
        }
    }

    /// <summary>
    /// Detected, tracked and extended-tracked count as found, and every other status clears
    /// targetFound for Update to act on.
    /// </summary>
    public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
    {
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
                                newStatus == TrackableBehaviour.Status.TRACKED ||
                                newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            targetFound = true;
        }
        else
        {
            targetFound = false;
        }
    }
}
