/*
 * Plays three interface sound clips, set in the Inspector, through one AudioSource that the
 * RequireComponent attribute guarantees; the first instance persists across scenes and later
 * copies destroy themselves.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioPlay : MonoBehaviour {

    public static AudioPlay instance;
    [SerializeField]
    private AudioClip clickClip;
    [SerializeField]
    private AudioClip touchClip;
    [SerializeField]
    private AudioClip foundClip;

    public AudioSource audio;

    void Awake() {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Use this for initialization
    void Start () {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        // The play methods use this field, so they depend on Start having run first.
        audio = GetComponent<AudioSource>();
    }

    public void PlayClick() {
        audio.PlayOneShot(clickClip);
    }
    public void PlayTouch()
    {
        audio.PlayOneShot(touchClip);
    }

    public void PlayFound()
    {
        audio.PlayOneShot(foundClip);
    }
}
