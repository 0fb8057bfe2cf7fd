/*
 * Builds in code a scene for a card-fighting AR game: a main camera, a canvas with two health
 * bars, portraits and info and replay panels, a focus controller and nine cards, each a tracked
 * image target carrying a character script whose public fields are filled by reflection. Run
 * splits a text line, checks it against the commands table and the card names, and turns it into a
 * tracker change, a tap, a touch, a part, a replay or a focus call. An action command is then
 * followed by one frame, while wait runs many. Every message the scripts log during the command is
 * collected and collapsed, and the command's answer comes last. State, Effects, Clip and Sound
 * read the live objects back. The constructor must finish first, since it resets Engine and runs
 * the first frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

/// <summary>
/// Plays the host's part, as Unity and the phone would: builds in code what the scene holds, then
/// answers one command a line, running frames at 60 per second.
/// </summary>
public class Game
{
    /// <summary>
    /// One printed card: its image target, the card object with the character's script, and the
    /// model with its clips.
    /// </summary>
    public class Card
    {
        /// <summary>
        /// Its tracker status is what show and hide change.
        /// </summary>
        public TrackableBehaviour imageTarget;
        /// <summary>
        /// The object that touch and part pass to Engine; it holds the script, a Rigidbody, an
        /// AudioSource and a 0.1 collider.
        /// </summary>
        public GameObject card;
        public GameObject content;
        /// <summary>
        /// Stays empty for Animator-driven scripts, so Clip returns null for them without reading
        /// their missing Animation.
        /// </summary>
        public AnimationClip[] clips = new AnimationClip[0];
    }

    /// <summary>
    /// Each script, with the sizes its code indexes: touch and fight clips (or Animator values),
    /// hand effects, hand positions, tap sounds and cast sounds.
    /// </summary>
    static readonly (string name, Func<GameObject, MonoBehaviour> add, bool animator, int touch, int fight, int effects, int positions, int sounds, int casts)[] scripts =
    {
        ("droidGirl", card => card.AddComponent<droidGirl>(), true, 3, 2, 3, 2, 1, 1),
        ("heavyCyborg", card => card.AddComponent<heavyCyborg>(), false, 5, 3, 2, 2, 4, 2),
        ("mechRobot", card => card.AddComponent<mechRobot>(), true, 5, 2, 3, 4, 1, 2),
        ("mechaRobot", card => card.AddComponent<mechaRobot>(), false, 5, 3, 2, 2, 1, 2),
        ("modularRobot", card => card.AddComponent<modularRobot>(), true, 4, 2, 4, 3, 1, 1),
        ("robotGirl", card => card.AddComponent<robotGirl>(), false, 4, 3, 2, 2, 3, 2),
        ("scifiElf", card => card.AddComponent<scifiElf>(), false, 3, 3, 2, 2, 2, 2),
        ("techTrooper", card => card.AddComponent<techTrooper>(), false, 3, 4, 3, 3, 1, 3),
        ("titanRobot", card => card.AddComponent<titanRobot>(), false, 4, 3, 2, 2, 1, 2),
    };

    /// <summary>
    /// Each command with the number of words that follow it.
    /// </summary>
    static readonly Dictionary<string, int> commands = new Dictionary<string, int>
    {
        ["show"] = 1, ["hide"] = 1, ["tap"] = 1, ["wait"] = 1, ["touch"] = 2, ["part"] = 2,
        ["replay"] = 0, ["auto"] = 0, ["macro"] = 0, ["pause"] = 0, ["resume"] = 0, ["state"] = 0,
    };

    /// <summary>
    /// One bar per slot, running from 0 to 100. The same array is handed to every script and to
    /// healthReset, so their changes show up here.
    /// </summary>
    public readonly Slider[] healthSlider = new Slider[2];
    /// <summary>
    /// One portrait per slot; State prints "-" for a slot whose sprite is null.
    /// </summary>
    public readonly Image[] Image = new Image[2];
    /// <summary>
    /// The parents of the bars, so hiding one also hides its bar.
    /// </summary>
    public readonly GameObject[] ImageSlider = new GameObject[2];
    public readonly GameObject info;
    public readonly GameObject replay;
    public readonly TargetAmount trackerNumberCheck;
    public readonly healthReset healthReset;
    public readonly focusMode focusMode;
    /// <summary>
    /// Keyed by the script names in the scripts table; every command resolves its card arguments
    /// here.
    /// </summary>
    public readonly Dictionary<string, Card> cards = new Dictionary<string, Card>();
    /// <summary>
    /// Holds only the current command's messages, because Run clears it before each command.
    /// </summary>
    readonly List<string> logged = new List<string>();

    public Game()
    {
        Engine.Reset();
        // Messages from the constructor's first frame also land here, but the first Run clears
        // them.
        Application.logMessageReceived += (condition, stackTrace, type) => logged.Add(condition);

        GameObject camera = new GameObject("ARCamera");
        // The tag lets Camera.main find this camera, which tap uses to project a model onto the
        // screen.
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 5, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<VuforiaBehaviour>();
        GameObject lookat = new GameObject("lookat");
        // Level with the camera at z = -10 but at ground height. The scripts receive it as their
        // lookat field.
        lookat.transform.position = new Vector3(0, 0, -10);
        // The scripts get this object, and State reads its numImageTargets.
        trackerNumberCheck = new GameObject("trackerNumberCheck").AddComponent<TargetAmount>();

        GameObject canvas = new GameObject("Canvas");
        for (int slot = 0; slot < 2; slot++)
        {
            // The bars show only in a fight and the info panel once a character appears.
            ImageSlider[slot] = Child("ImageSlider" + slot, canvas);
            ImageSlider[slot].SetActive(false);
            // The bar is a child of ImageSlider, so it starts hidden along with its inactive
            // parent. It also starts full.
            healthSlider[slot] = Child("healthSlider" + slot, ImageSlider[slot]).AddComponent<Slider>();
            healthSlider[slot].maxValue = 100;
            healthSlider[slot].value = 100;
            // Portraits hang directly off the canvas, so they stay visible while the bars are
            // hidden.
            Image[slot] = Child("Image" + slot, canvas).AddComponent<Image>();
        }
        info = Child("info", canvas);
        info.SetActive(false);
        // Left active here; the replay command checks activeInHierarchy each time it runs.
        replay = Child("replay", canvas);
        focusMode = new GameObject("focusMode").AddComponent<focusMode>();

        for (int index = 0; index < scripts.Length; index++)
        {
            // The index both picks the table row and sets the card's place in the row.
            cards[scripts[index].name] = Build(index, camera, lookat);
        }
        // All of healthReset's fields are set before the Step below, which runs every Start.
        healthReset = canvas.AddComponent<healthReset>();
        healthReset.healthSlider = healthSlider;
        healthReset.replay = replay;
        healthReset.card7 = cards["modularRobot"].card;
        healthReset.card10 = cards["titanRobot"].card;

        // The first frame: every Start runs and Vuforia starts.
        Engine.Step();
    }

    /// <summary>
    /// Runs one command and returns what it shows: the scripts' log, each distinct message once
    /// with its count, as the engine's console collapses them, then the command's own answer.
    /// </summary>
    public string Run(string line)
    {
        // Runs of spaces give no empty words. A blank line returns "" without clearing the log or
        // running a frame.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        logged.Clear();
        string answer = Command(words);
        // GroupBy keeps the order of first appearance. For example, three "hit" messages and one
        // "DEATH" give "hit (x3)" then "DEATH".
        IEnumerable<string> console = logged.GroupBy(message => message).Select(group => group.Count() == 1 ? group.Key : group.Key + " (x" + group.Count() + ")");
        // Empty texts are dropped, so a silent command with no answer returns "".
        return string.Join(Environment.NewLine, console.Append(answer).Where(text => text.Length > 0));
    }

    /// <summary>
    /// The names of the effects shown now, one entry for each.
    /// </summary>
    public List<string> Effects()
    {
        // Copies made by instantiating get the "(Clone)" suffix. Each copy is its own entry, so
        // two copies of one effect are listed twice.
        return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.name).Where(name => name.EndsWith("(Clone)")).ToList();
    }

    /// <summary>
    /// The clip the card's model plays now, or null.
    /// </summary>
    public string Clip(string name)
    {
        Animation animation = cards[name].content.GetComponent<Animation>();
        // Clips are stored touch first, then fight. If two clips play at once, the touch clip is
        // reported.
        AnimationClip playing = cards[name].clips.FirstOrDefault(clip => animation.IsPlaying(clip.name));
        return playing == null ? null : playing.name;
    }

    /// <summary>
    /// The sound the card plays now, or null.
    /// </summary>
    public string Sound(string name)
    {
        AudioSource sound = cards[name].card.GetComponent<AudioSource>();
        // Gives a name only while the source is playing; the clip assigned afterwards does not
        // matter.
        return sound.isPlaying ? sound.clip.name : null;
    }

    string Command(string[] words)
    {
        int arguments;
        if (!commands.TryGetValue(words[0], out arguments))
        {
            return "unknown command: " + words[0];
        }
        // The word count must be exactly one more than the command's arity. For example, "touch
        // droidGirl" has 2 words but needs 3, so it gets the usage text.
        if (words.Length != arguments + 1)
        {
            return "usage: show|hide|tap NAME, touch|part A B, wait SECONDS, replay, auto, macro, pause, resume, state";
        }
        // For wait the argument is a number, so named stays empty. For the other commands every
        // argument becomes a Card, or null when unknown.
        Card[] named = words.Skip(1).Where(word => words[0] != "wait").Select(word => cards.GetValueOrDefault(word)).ToArray();
        if (named.Contains(null))
        {
            // Names the first unknown word, not all of them.
            return "unknown card: " + words.Skip(1).First(word => !cards.ContainsKey(word)) + " (cards: " + string.Join(", ", cards.Keys) + ")";
        }
        switch (words[0])
        {
            case "show":
                named[0].imageTarget.OnTrackerUpdate(TrackableBehaviour.Status.TRACKED);
                break;
            case "hide":
                named[0].imageTarget.OnTrackerUpdate(TrackableBehaviour.Status.NO_POSE);
                break;
            case "tap":
                // Aims at the model's position on screen. Whether the tap counts depends on what
                // the ray from that point hits.
                Engine.Tap(Camera.main.WorldToScreenPoint(named[0].content.transform.position));
                break;
            case "touch":
                // The order A, B is passed through unchanged.
                Engine.Touch(named[0].card, named[1].card);
                break;
            case "part":
                Engine.Part(named[0].card, named[1].card);
                break;
            case "wait":
                double seconds;
                // The invariant culture makes "0.55" parse the same in every locale. Negative
                // values are refused.
                if (!double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
                {
                    return "not a number of seconds: " + words[1];
                }
                // The frame count is the rounded product of seconds and the frame rate. At 60
                // frames per second, 0.55 s gives 33 frames and 0.02 s gives round(1.2) = 1 frame,
                // while 0.005 s gives 0 and runs nothing.
                for (int frame = (int)Math.Round(seconds * Engine.FrameRate); frame > 0; frame--)
                {
                    Engine.Step();
                }
                // Returns directly, so wait adds no extra frame.
                return "";
            case "replay":
                if (!replay.activeInHierarchy)
                {
                    // The refusal runs no frame.
                    return "the replay button is not shown";
                }
                healthReset.resetHealth();
                break;
            case "auto":
                focusMode.AUTO();
                break;
            case "macro":
                focusMode.MACRO();
                break;
            case "pause":
                Engine.Pause(true);
                break;
            case "resume":
                Engine.Pause(false);
                break;
            // Only state gets here, since every other known command has its own case. It runs no
            // frame.
            default:
                return State();
        }
        // Every action command is followed by exactly one frame, so the scripts' reactions appear
        // in the log Run returns.
        Engine.Step();
        return "";
    }

    string State()
    {
        List<string> lines = new List<string>();
        lines.Add("bars: " + healthSlider[0].value.ToString("0.0", CultureInfo.InvariantCulture) + " | " + healthSlider[1].value.ToString("0.0", CultureInfo.InvariantCulture));
        lines.Add("portraits: " + string.Join(" | ", Image.Select(image => image.sprite == null ? "-" : image.sprite.name)));
        // Lists the bars, the info panel, the replay button and then the models, keeping only
        // those active in the hierarchy.
        lines.Add("shown: " + Listed(new[] { ImageSlider[0], ImageSlider[1], info, replay }.Concat(cards.Values.Select(c => c.content)).Where(o => o.activeInHierarchy).Select(o => o.name)));
        foreach (KeyValuePair<string, Card> card in cards.Where(c => c.Value.content.activeInHierarchy))
        {
            Animator animator = card.Value.content.GetComponent<Animator>();
            Renderer renderer = card.Value.content.GetComponent<Renderer>();
            string sound = Sound(card.Key);
            // Animator models report their integer "animate" parameter; the others report their
            // playing clip or "none".
            lines.Add(card.Value.content.name + ": " + (animator != null ? "animate " + animator.GetInteger("animate") : "clip " + (Clip(card.Key) ?? "none"))
                + ", yaw " + card.Value.content.transform.eulerAngles.y.ToString("0", CultureInfo.InvariantCulture)
                + ", scale " + card.Value.content.transform.localScale.x.ToString("0.00", CultureInfo.InvariantCulture)
                + (renderer != null ? ", material " + renderer.material.name : "")
                + (sound != null ? ", sound " + sound : ""));
        }
        // Repeated effects are counted, for example "x.groundEffect(Clone) x2".
        lines.Add("effects: " + Listed(Effects().GroupBy(name => name).Select(group => group.Count() == 1 ? group.Key : group.Key + " x" + group.Count())));
        lines.Add("focus: " + CameraDevice.Instance.CurrentFocusMode);
        lines.Add("image targets: " + trackerNumberCheck.numImageTargets);
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// One card, laid in a row in front of the camera, with its script's fields filled as the
    /// scene would fill them; art is a named placeholder.
    /// </summary>
    Card Build(int index, GameObject camera, GameObject lookat)
    {
        var script = scripts[index];
        string name = script.name;
        Card built = new Card();
        GameObject target = new GameObject(name + " imageTarget");
        // The x positions are -8, -6 and so on up to 8, two apart, with index 4 (modularRobot) at
        // the origin.
        target.transform.position = new Vector3((index - 4) * 2, 0, 0);
        built.imageTarget = target.AddComponent<TrackableBehaviour>();
        built.card = Child(name, target);
        built.card.tag = "card";
        built.card.AddComponent<Rigidbody>();
        built.card.AddComponent<AudioSource>();
        // The card's collider is small, 0.1, while the model gets a default-sized one of its own.
        built.card.AddComponent<SphereCollider>().radius = 0.1f;
        built.content = Child(name + " model", built.card);
        built.content.AddComponent<SphereCollider>();
        // The script goes on the card, not the model. Its fields are filled below, before the
        // constructor's first frame runs Start.
        MonoBehaviour behaviour = script.add(built.card);

        if (script.animator)
        {
            // Makes touch + fight + 1 states. droidGirl, with 3 and 2, gets states 0 to 5.
            built.content.AddComponent<Animator>().states = Enumerable.Range(0, script.touch + script.fight + 1).Select(value => "state " + value).ToArray();
            // The values are produced only when the script has these fields, as with every Set
            // below.
            Set(behaviour, "TouchAnimeAmount", () => script.touch);
            Set(behaviour, "FightAnimeAmount", () => script.fight);
        }
        else
        {
            // Index 0 is Idle, lasting 2.4 s; the rest are Touch1 and up, lasting 1 s each.
            // heavyCyborg's 5 gives Idle and Touch1 to Touch4.
            AnimationClip[] touch = Enumerable.Range(0, script.touch).Select(n => new AnimationClip { name = n == 0 ? "Idle" : "Touch" + n, length = n == 0 ? 2.4f : 1f }).ToArray();
            // Index 0 is Death, lasting 1.5 s; the rest are Fight1 and up. A fight count of 3
            // gives Death, Fight1 and Fight2.
            AnimationClip[] fight = Enumerable.Range(0, script.fight).Select(n => new AnimationClip { name = n == 0 ? "Death" : "Fight" + n, length = n == 0 ? 1.5f : 1f }).ToArray();
            built.clips = touch.Concat(fight).ToArray();
            Animation animation = built.content.AddComponent<Animation>();
            foreach (AnimationClip clip in built.clips)
            {
                // Registered under its own name, so lookups such as animation["Fight1"] find it.
                animation.AddClip(clip, clip.name);
            }
            Set(behaviour, "TouchAnimation", () => touch);
            Set(behaviour, "FightAnimation", () => fight);
        }

        Set(behaviour, "TargetUserCamera", () => camera);
        Set(behaviour, "lookat", () => lookat);
        Set(behaviour, "trackerNumberCheck", () => trackerNumberCheck.gameObject);
        Set(behaviour, "healthSlider", () => healthSlider);
        Set(behaviour, "Image", () => Image);
        Set(behaviour, "ImageSlider", () => ImageSlider);
        Set(behaviour, "info", () => info);
        Set(behaviour, "imageTarget", () => target);
        Set(behaviour, "content", () => built.content);
        // The sprite is named after the card, which is the name the portraits show.
        Set(behaviour, "sprite", () => new Sprite { name = name });
        // These objects only exist when the script has the field; copies of them are what Effects
        // lists.
        Set(behaviour, "appearanceEffect", () => new GameObject(name + ".appearanceEffect"));
        Set(behaviour, "groundEffect", () => new GameObject(name + ".groundEffect"));
        Set(behaviour, "holdCastEffect", () => Placeholders(name + ".holdCastEffect", script.effects));
        // The row's positions count sets the number of hands, each a child of the model placed by
        // Hand.
        Set(behaviour, "holdCastPosition", () => Enumerable.Range(0, script.positions).Select(n => Hand(name + ".holdCastPosition" + n, built.content, n)).ToArray());
        Set(behaviour, "startSound", () => new AudioClip { name = name + ".startSound", length = 1.5f });
        Set(behaviour, "animationSound", () => Sounds(name + ".animationSound", script.sounds));
        Set(behaviour, "castSound", () => Sounds(name + ".castSound", script.casts));
        // Every script that has this field gets five, changeEffect0 to changeEffect4.
        Set(behaviour, "changeEffect", () => Placeholders(name + ".changeEffect", 5));
        Set(behaviour, "effectPlace", () => Child(name + ".effectPlace", built.card));
        Set(behaviour, "touchBuff", () => new GameObject(name + ".touchBuff"));
        Set(behaviour, "UltimateNova", () => new GameObject(name + ".UltimateNova"));
        // Nine materials, material0 to material8.
        Set(behaviour, "material", () => Enumerable.Range(0, 9).Select(n => new Material { name = name + ".material" + n }).ToArray());
        Set(behaviour, "rendMaterial", () =>
        {
            // The Renderer is created only inside this lambda. Models whose script has no
            // rendMaterial field therefore have none.
            Renderer renderer = built.content.AddComponent<Renderer>();
            renderer.material = new Material { name = name + ".skin" };
            return renderer;
        });
        return built;
    }

    /// <summary>
    /// Fills a public field of the script, where the script has one of that name.
    /// </summary>
    static void Set(MonoBehaviour script, string field, Func<object> value)
    {
        // GetField finds public fields only. A missing field skips the value's construction, while
        // a value of the wrong type makes SetValue throw.
        FieldInfo info = script.GetType().GetField(field);
        if (info != null)
        {
            info.SetValue(script, value());
        }
    }

    static string Listed(IEnumerable<string> names)
    {
        // An empty sequence prints as "none".
        return names.Any() ? string.Join(", ", names) : "none";
    }

    static GameObject Child(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        // The parent is set first, so zero local position puts the child exactly at its parent.
        child.transform.localPosition = new Vector3(0, 0, 0);
        return child;
    }

    static GameObject Hand(string name, GameObject model, int index)
    {
        GameObject hand = Child(name, model);
        // Even indexes go to x = -0.3 and odd ones to 0.3, rising 0.2 per pair. Index 0 gives
        // (-0.3, 1), 1 gives (0.3, 1), 2 gives (-0.3, 1.2) and 3 gives (0.3, 1.2).
        hand.transform.localPosition = new Vector3(index % 2 == 0 ? -0.3f : 0.3f, 1 + 0.2f * (index / 2), 0);
        return hand;
    }

    static GameObject[] Placeholders(string name, int count)
    {
        // Names end in the index; for example, count 5 gives changeEffect0 to changeEffect4.
        return Enumerable.Range(0, count).Select(n => new GameObject(name + n)).ToArray();
    }

    static AudioClip[] Sounds(string name, int count)
    {
        // Every sound lasts 1 s, so a sound started by a tap ends after 60 frames.
        return Enumerable.Range(0, count).Select(n => new AudioClip { name = name + n, length = 1f }).ToArray();
    }
}
