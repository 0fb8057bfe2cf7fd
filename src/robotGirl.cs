/*
 * Drives an augmented-reality fighter that appears when its Vuforia image target is tracked, idles
 * facing the camera, reacts to taps, and fights when a "card" object collides with it. The
 * tracking callback only sets targetFound. Update reads that flag every frame, runs a one-time
 * appearance step, and then runs either the idle branch or the fight branch depending on idle. The
 * collision callbacks switch idle off and on, and the fight branch lowers the other slot's health
 * bar while watching its own. When tracking is lost, Update undoes the appearance step so that the
 * next detection replays it.
 */
using UnityEngine;
using Vuforia;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine.UI;

public class robotGirl : MonoBehaviour, ITrackableEventHandler
{
    /// <summary>
    /// Its position is what the character turns toward while idle, using the yaw only.
    /// </summary>
    public GameObject TargetUserCamera;
    public GameObject lookat;
    /// <summary>
    /// Each tracked frame reads numImageTargets from the TargetAmount component on this object; a
    /// value of 1 forces the character back to idle.
    /// </summary>
    public GameObject trackerNumberCheck;
    /// <summary>
    /// There is one bar per slot. healthSlider[no] is this character's own bar and the other index
    /// belongs to the opponent. A value of 0 means defeat, and OnCollisionExit refills the own bar
    /// to 100.
    /// </summary>
    public Slider[] healthSlider;
    /// <summary>
    /// These slot images can be shared with other characters. An image whose sprite is null counts
    /// as a free slot when this character appears, and ImageSlider[no] is that slot's bar object,
    /// shown only during a fight.
    /// </summary>
    public Image[] Image;
    public GameObject[] ImageSlider;
    public Sprite sprite;
    /// <summary>
    /// The slot index, 0 or 1, is chosen on each appearance: 0 if Image[0] is empty, otherwise 1.
    /// </summary>
    private int no;
    /// <summary>
    /// death is set when the own bar reaches 0 during a fight. deathOnce makes the death clip start
    /// only once, and both flags clear when idle resumes.
    /// </summary>
    private bool death;
    private bool deathOnce;
    public GameObject info;
    public GameObject imageTarget;
    private TrackableBehaviour mTrackableBehaviour;
    public GameObject content;
    public GameObject appearanceEffect;
    public GameObject groundEffect;
    public GameObject[] holdCastEffect;
    public GameObject[] holdCastPosition;
    /// <summary>
    /// The hold-cast effects are created on first use and afterwards only toggled and moved. Cast
    /// goes with FightAnimation[1] and Cast2 with FightAnimation[2].
    /// </summary>
    private GameObject Cast;
    private GameObject Cast2;
    /// <summary>
    /// This is the ground effect from the latest card contact. While it still exists, no new one is
    /// spawned.
    /// </summary>
    private GameObject fightEffect;
    public AudioClip startSound;

    public int minDamage = 1;
    public int maxDamage = 5;
    public int Health;
    public int damageStrength;
    public int damage = 15;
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
    /// <summary>
    /// A tap that hits the character sets this flag, and it is consumed later in the same frame.
    /// </summary>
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

    public Material[] material;
    public Renderer rendMaterial;
    /// <summary>
    /// This index into material is used by the next tap. It wraps after 9 entries, so material
    /// needs at least nine.
    /// </summary>
    int m;

    /// <summary>
    /// This stays true until the appearance step has run for the current detection, and it is set
    /// back to true when tracking is lost.
    /// </summary>
    bool once = true;
    /// <summary>
    /// scale runs the tap pulse, on marks its shrinking half, and s is the per-frame scale step.
    /// </summary>
    bool scale;
    bool on;
    float s;

    /// <summary>
    /// Registers for tracking callbacks only if the image target carries a TrackableBehaviour, and
    /// caches the clip counts and the audio source. content starts hidden until TimeDelay shows it.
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
    }

    void Update()
    {
        if(targetFound)
        {
            if(once)
            {
                // Claims slot 0 if it is free, else slot 1. For example, if another character has
                // already put its sprite in Image[0], this one gets no = 1.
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
                // The appearance effect lives for delay seconds. TimeDelay shows content after the
                // same delay, but only if tracking still holds then.
                GameObject appear = Instantiate(appearanceEffect, this.gameObject.transform.position, appearanceEffect.transform.rotation);
                StartCoroutine(TimeDelay(delay));
                Destroy(appear, delay);
                content.GetComponent<Animation>().Play(TouchAnimation[0].name);
                sound.clip = startSound;
                sound.Play();
                
                once = false;
                imageTarget.transform.eulerAngles = new Vector3(0,0,0);
            }

            // The slot's fight bar is hidden here every frame. The fight branch below turns it
            // back on in the same frame, so it stays off only while idle.
            if(ImageSlider[no].activeSelf)
            {
                ImageSlider[no].SetActive(false);
            }

            if(idle)
            {
                // Only the yaw of the look rotation is kept, so the character stays upright while
                // turning toward the camera.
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

                // A release counts as a tap on the character only if the ray from the pointer hits
                // a collider whose name equals content's name.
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
            
                // Without a tap, the idle clip restarts whenever nothing is playing, so a finished
                // tap clip falls back to idle.
                if (!mdl)
                {
                    if (!content.GetComponent<Animation>().isPlaying) content.GetComponent<Animation>().Play(TouchAnimation[0].name);
                }
                if (mdl)
                {
                    scale = true;

                    // Each tap swaps in the next material. For example, m runs 0, 1, … 8 and then
                    // back to 0.
                    rendMaterial.material = material[m];
                    m++;
                    if (m == 9) m = 0;
                    Debug.Log("M: " + m);

                    mdl = false;
                    Debug.Log("Amount:" + TouchAnimeAmount);
                    // For example, with four touch clips, taps play clips 1, 2, 3 and then 1
                    // again, and modelSound(n) plays animationSound[n - 1].
                    content.GetComponent<Animation>().Play(TouchAnimation[n].name);
                    modelSound(n);
                    n++;
                    if (n == TouchAnimeAmount)
                    {
                        n = 1;
                    }
                }

                // Tap pulse: the step s grows by 0.02 each frame. From a scale of 1, the growth
                // after k frames is 0.01·k·(k+1), which passes 3 at frame 14 (1 + 2.1 = 3.1). It
                // then shrinks with the same growing step until x drops below 1, and ends back at 1.
                // The speed depends on frame rate.
                if(scale)
                {
                    if(content.transform.localScale.x > 3)
                    {
                        Debug.Log("1111");
                        on = true;
                        s = 0;
                    }
                    if(content.transform.localScale.x <= 3 && !on)
                    {
                        s = s + 0.02f;
                        content.transform.localScale = new Vector3(content.transform.localScale.x + s, content.transform.localScale.y + s, content.transform.localScale.z + s);
                    }
                    if(content.transform.localScale.x >= 1 && on)
                    {
                        s = s - 0.02f;
                        content.transform.localScale = new Vector3(content.transform.localScale.x + s, content.transform.localScale.y + s, content.transform.localScale.z + s);
                    }
                    if(content.transform.localScale.x < 1 && on == true)
                    {
                        on = false;
                        scale = false;
                        s = 0;
                        content.transform.localScale = new Vector3(1, 1, 1);
                    }
                }

                // While idle, each cast effect is hidden once its clip is no longer playing.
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

                // A new attack starts only when the previous clip has finished, so damage lands
                // once per clip, and only while neither bar is empty.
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

                        // Slider clamps its value to its range, so with a minimum of 0 a hit
                        // larger than what remains still lands exactly on 0. This check and the
                        // attack guard above rely on that.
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
                }
                // Defeat is judged on the own bar, healthSlider[no], which the other character
                // lowers. Stopping the current clip first lets the death clip start below.
                if(!death)
                {
                    if (healthSlider[no].value == 0)
                    {
                        content.GetComponent<Animation>().Stop();
                        death = true;
                    }
                }
                // The death clip plays once per fight, and deathOnce keeps it from restarting
                // every frame.
                if (death && !deathOnce)
                {
                    Debug.Log("RobotGirl DEATH");
                    content.GetComponent<Animation>().Play(FightAnimation[0].name);
                    deathOnce = true;
                }

                if (content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name))
                {
                    // The cast effect is created once and reused. It is not parented, so it is
                    // moved to holdCastPosition every frame, and TimeDelayCast makes it visible
                    // 0.3 s later if this clip still plays.
                    if (Cast == null)
                    {
                        Cast = Instantiate(holdCastEffect[0], holdCastPosition[0].transform.position, holdCastPosition[0].transform.rotation);
                    }
                    if (Cast != null)
                    {
                        if (Cast.activeSelf != true)
                        {
                            StartCoroutine(TimeDelayCast(0.3f));
                        }
                        Cast.transform.position = holdCastPosition[0].transform.position;
                    }
                }
                // Cast is hidden again as soon as FightAnimation[1] stops, including when the
                // death clip replaces it.
                if (!content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name))
                {
                    if (Cast != null && Cast.activeSelf)
                    {
                        Cast.SetActive(false);
                    }
                }
                // Cast2 is shown at once rather than after a delay, and it follows
                // holdCastPosition[1] while FightAnimation[2] plays.
                if (content.GetComponent<Animation>().IsPlaying(FightAnimation[2].name))
                {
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
                if (!content.GetComponent<Animation>().IsPlaying(FightAnimation[2].name))
                {
                    if (Cast2 != null && Cast2.activeSelf)
                    {
                        Cast2.SetActive(false);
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
            // This runs once per loss, since once is set back to true. It frees the sprite slot
            // for other characters, hides the UI, effects and content, and lets the appearance
            // step run on the next detection.
            if(!targetFound && !once)
            {
                Image[no].sprite = null;
                ImageSlider[no].SetActive(false);
                once = true;
                idle = true;
                info.SetActive(false);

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
    /// Contact with a "card" object starts a fight. idle turns off, and the animation stops so the
    /// fight branch can start its first attack on the next frame. The body becomes kinematic so
    /// physics no longer moves it, and a ground effect lasting 0.75 s is spawned.
    /// </summary>
    private void OnCollisionEnter(Collision info)
    {
        Debug.Log("Detected collision between " + content.name + " and name: " + info.collider.name);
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
    /// Keeps facing the card on each frame of contact. It attaches the ground effect to content so
    /// the effect moves with the character until it is destroyed.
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
    /// Ending contact returns to idle, turns toward lookat, and refills the own bar to 100 so the
    /// next fight starts full. The opponent's bar is not touched here.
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
            this.gameObject.GetComponent<Rigidbody>().isKinematic = false;
            content.transform.LookAt(lookat.transform);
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
    /// Started whenever Cast is found hidden while FightAnimation[1] plays. After 0.3 s it shows
    /// Cast only if that clip is still playing.
    /// </summary>
    IEnumerator TimeDelayCast (float time)
    {
        yield return new WaitForSeconds(time);
        Cast.SetActive(content.GetComponent<Animation>().IsPlaying(FightAnimation[1].name));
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
    /// This uses the same 1-based mapping for fight clips. A null entry leaves the audio source as
    /// it was.
    /// </summary>
    void castingSound(int s)
    {
        if (castSound[s - 1] != null)
        {
            sound.clip = castSound[s - 1];
            sound.Play();
        }
    }

    /// <summary>
    /// Detected, tracked and extended-tracked all count as found, and any other status clears
    /// targetFound. Update acts on the flag on its next frame.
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

    void scaling()
    {

    }

}
