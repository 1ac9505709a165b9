// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement), not Unity
// itself: only the members that the game's scripts and the host example call, run headless. Nothing is
// drawn; a frame runs when the host calls Engine.RunFrame, and the clock moves on 1/60 s a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public static Vector2 zero { get { return new Vector2( 0, 0 ); } }

        public Vector2( float x, float y )
        {
            this.x = x;
            this.y = y;
        }

        public static float Distance( Vector2 a, Vector2 b )
        {
            return (float)Math.Sqrt( ( a.x - b.x ) * ( a.x - b.x ) + ( a.y - b.y ) * ( a.y - b.y ) );
        }

        public static implicit operator Vector3( Vector2 v ) { return new Vector3( v.x, v.y, 0 ); }

        public static implicit operator Vector2( Vector3 v ) { return new Vector2( v.x, v.y ); }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3( float x, float y, float z )
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect( float x, float y, float width, float height )
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains( Vector2 point )
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public static implicit operator Color( Color32 c ) { return new Color { r = c.r / 255f, g = c.g / 255f, b = c.b / 255f, a = c.a / 255f }; }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32( byte r, byte g, byte b, byte a )
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Random
    {
        private static System.Random rng = new System.Random();

        /// <summary>
        /// An int from min up to max, max excluded.
        /// </summary>
        public static int Range( int min, int max ) { return rng.Next( min, Math.Max( min, max ) ); }
    }

    public static class Debug
    {
        public static void Log( object message ) { Console.WriteLine( message ); }
        public static void LogWarning( object message ) { Console.WriteLine( "warning: " + message ); }
        public static void LogError( object message ) { Console.WriteLine( "error: " + message ); }
    }

    public static class Application
    {
        /// <summary>
        /// Only stored: a frame runs only when the host calls Engine.RunFrame, and the clock always
        /// moves 1/60 s, unlike Unity, where this value paces frames.
        /// </summary>
        public static int targetFrameRate;

        /// <summary>
        /// Only prints the address; Unity would open it.
        /// </summary>
        public static void OpenURL( string url ) { Console.WriteLine( "open url: " + url ); }
    }

    /// <summary>
    /// The host sets the screen's size.
    /// </summary>
    public static class Screen
    {
        public static int width;
        public static int height;
    }

    /// <summary>
    /// The host sets the finger's position, and presses or releases it for the next frame.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool pressed;
        public static bool released;

        public static bool GetMouseButtonDown( int button ) { return button == 0 && pressed; }
        public static bool GetMouseButtonUp( int button ) { return button == 0 && released; }
    }

    /// <summary>
    /// Saved values, written to PlayerPrefs.txt in the working folder by Save and read back at the
    /// next start.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string path = "PlayerPrefs.txt";
        private static Dictionary<string, int> values = new Dictionary<string, int>();

        static PlayerPrefs()
        {
            if( File.Exists( path ) )
            {
                foreach( string line in File.ReadAllLines( path ) )
                {
                    string[] pair = line.Split( '=' );
                    values[ pair[ 0 ] ] = int.Parse( pair[ 1 ] );
                }
            }
        }

        public static void SetInt( string key, int value ) { values[ key ] = value; }
        public static int GetInt( string key ) { return values.TryGetValue( key, out int value ) ? value : 0; }
        public static bool HasKey( string key ) { return values.ContainsKey( key ); }

        /// <summary>
        /// Only this call writes the file, unlike Unity, which also saves on quit; values are held
        /// as ints only.
        /// </summary>
        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach( KeyValuePair<string, int> pair in values )
            {
                lines.Add( pair.Key + "=" + pair.Value );
            }
            File.WriteAllLines( path, lines );
        }
    }

    [AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
    public class RequireComponent : Attribute
    {
        public Type type;

        public RequireComponent( Type type ) { this.type = type; }
    }

    [AttributeUsage( AttributeTargets.Field )]
    public class SerializeField : Attribute
    {
    }

    /// <summary>
    /// The scene's objects, behaviours, coroutines and frame jobs, and the frame loop.
    /// </summary>
    public static class Engine
    {
        internal static double now;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Routine> routines = new List<Routine>();
        internal static List<Func<bool>> jobs = new List<Func<bool>>();

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public double due;
        }

        /// <summary>
        /// Runs one frame: Starts due, each active behaviour's Update, coroutines, then the jobs
        /// (tweens, ad callbacks) that were waiting when the frame began; a job ends when it returns
        /// true. Then a press or release is over and the clock moves on.
        /// </summary>
        public static void RunFrame()
        {
            List<Func<bool>> waiting = new List<Func<bool>>( jobs );
            behaviours.RemoveAll( b => b.dead );
            foreach( MonoBehaviour b in behaviours.ToArray() )
            {
                if( !b.dead && !b.started && b.gameObject.activeInHierarchy )
                {
                    b.started = true;
                    b.Call( "Start" );
                }
            }
            foreach( MonoBehaviour b in behaviours.ToArray() )
            {
                if( !b.dead && b.started && b.gameObject.activeInHierarchy )
                {
                    b.Call( "Update" );
                }
            }
            routines.RemoveAll( r => r.owner.dead );
            foreach( Routine r in routines.ToArray() )
            {
                if( !r.owner.dead && r.owner.gameObject.activeInHierarchy && now >= r.due - 1e-6 )
                {
                    Resume( r );
                }
            }
            foreach( Func<bool> job in waiting )
            {
                if( job() )
                {
                    jobs.Remove( job );
                }
            }
            Input.pressed = false;
            Input.released = false;
            now += 1.0 / 60;
        }

        internal static void Later( Action action )
        {
            jobs.Add( () => { action(); return true; } );
        }

        internal static void Resume( Routine r )
        {
            if( r.body.MoveNext() )
            {
                WaitForSeconds wait = r.body.Current as WaitForSeconds;
                r.due = now + ( wait != null ? wait.seconds : 0.001 );
            }
            else
            {
                routines.Remove( r );
            }
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds( float seconds ) { this.seconds = seconds; }
    }

    /// <summary>
    /// A destroyed object compares equal to null and is false as a bool, as in Unity.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        internal virtual bool dead { get { return destroyed; } }

        public static bool operator ==( Object a, Object b )
        {
            bool aNull = (object)a == null || a.dead;
            bool bNull = (object)b == null || b.dead;
            return aNull || bNull ? aNull && bNull : ReferenceEquals( a, b );
        }

        public static bool operator !=( Object a, Object b ) { return !( a == b ); }

        public static implicit operator bool( Object o ) { return !( o == null ); }

        public override bool Equals( object other ) { return base.Equals( other ); }

        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Clones a GameObject with its components and children into the scene at the position given.
        /// </summary>
        public static T Instantiate<T>( T original, Vector3 position, Quaternion rotation ) where T : Object
        {
            // Only a GameObject can be cloned, and the rotation is ignored. Cloned behaviours
            // never join Engine.behaviours, so they get no Awake, Start or Update, unlike Unity.
            GameObject copy = ( original as GameObject ).Clone( null );
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            return copy as T;
        }

        /// <summary>
        /// Takes a GameObject and its children out of the scene.
        /// </summary>
        public static void Destroy( Object obj )
        {
            GameObject go = obj as GameObject;
            if( go == null )
            {
                return;
            }
            // Runs at once, not at the end of the frame as in Unity. A component passed here is
            // left in place, unlike Unity, which removes it.
            foreach( Transform child in go.transform.children.ToArray() )
            {
                Destroy( child.gameObject );
            }
            go.destroyed = true;
            Engine.objects.Remove( go );
            if( go.transform.parent != null )
            {
                go.transform.parent.children.Remove( go.transform );
            }
        }

        public static void DontDestroyOnLoad( Object target )
        {
            ( target as GameObject ).kept = true;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool kept;

        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; private set; }

        public bool activeInHierarchy
        {
            get { return activeSelf && ( transform.parent == null || transform.parent.gameObject.activeInHierarchy ); }
        }

        public GameObject( string name )
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add( this );
        }

        /// <summary>
        /// Sends no OnEnable or OnDisable. A behaviour added while its object was inactive never
        /// gets Awake here, unlike Unity, which runs it on first activation.
        /// </summary>
        public void SetActive( bool value ) { activeSelf = value; }

        /// <summary>
        /// Adds the component and those its RequireComponent attributes ask for; a behaviour added to
        /// an active object runs its Awake now, and its Start before its first Update.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            foreach( RequireComponent need in typeof( T ).GetCustomAttributes<RequireComponent>() )
            {
                if( GetComponent( need.type ) == null )
                {
                    Attach( (Component)Activator.CreateInstance( need.type ) );
                }
            }
            T component = new T();
            Attach( component );
            MonoBehaviour behaviour = component as MonoBehaviour;
            if( behaviour != null )
            {
                Engine.behaviours.Add( behaviour );
                if( activeInHierarchy )
                {
                    behaviour.Call( "Awake" );
                }
            }
            return component;
        }

        private void Attach( Component component )
        {
            component.gameObject = this;
            components.Add( component );
        }

        private Component GetComponent( Type type )
        {
            foreach( Component c in components )
            {
                if( type.IsInstanceOfType( c ) )
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent( typeof( T ) ); }

        /// <summary>
        /// Inactive objects are searched too, unlike Unity, which by default skips them.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            foreach( Transform child in transform.children )
            {
                if( found == null )
                {
                    found = child.gameObject.GetComponentInChildren<T>();
                }
            }
            return found;
        }

        internal GameObject Clone( Transform parent )
        {
            GameObject copy = new GameObject( name );
            copy.activeSelf = activeSelf;
            copy.transform.localScale = transform.localScale;
            copy.transform.SetParent( parent );
            foreach( Component c in components )
            {
                if( !( c is Transform ) )
                {
                    // MemberwiseClone copies fields shallowly, so references to objects in the
                    // original's hierarchy still point there, unlike Unity, which remaps them to
                    // the clone.
                    copy.Attach( c.Copy() );
                }
            }
            foreach( Transform child in transform.children )
            {
                child.gameObject.Clone( copy.transform );
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        internal override bool dead { get { return destroyed || gameObject.destroyed; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal Component Copy() { return (Component)MemberwiseClone(); }
    }

    public class Transform : Component
    {
        internal Transform parent;
        internal List<Transform> children = new List<Transform>();

        public Vector3 position;
        public Vector3 localScale = new Vector3( 1, 1, 1 );

        public int childCount { get { return children.Count; } }

        public Transform GetChild( int index ) { return children[ index ]; }

        /// <summary>
        /// The transform is not taken out of its old parent's children, unlike Unity. No world or
        /// local position is worked out either.
        /// </summary>
        public void SetParent( Transform newParent )
        {
            parent = newParent;
            if( newParent != null )
            {
                newParent.children.Add( this );
            }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public static void print( object message ) { Debug.Log( message ); }

        /// <summary>
        /// Runs the routine to its first yield now; WaitForSeconds resumes it on the engine's clock.
        /// </summary>
        public void StartCoroutine( IEnumerator routine )
        {
            Engine.Routine r = new Engine.Routine { owner = this, body = routine };
            Engine.routines.Add( r );
            Engine.Resume( r );
        }

        internal void Call( string method )
        {
            MethodInfo m = GetType().GetMethod( method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
            if( m != null )
            {
                m.Invoke( this, null );
            }
        }
    }

    /// <summary>
    /// An orthographic camera at its object's position: the screen's height spans twice
    /// orthographicSize world units.
    /// </summary>
    public class Camera : Component
    {
        public float orthographicSize = 5f;

        /// <summary>
        /// The first active camera is returned, whatever its tag, unlike Unity, which looks for the
        /// MainCamera tag.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach( GameObject go in Engine.objects )
                {
                    Camera c = go.GetComponent<Camera>();
                    if( c != null && go.activeInHierarchy )
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        private float UnitsPerPixel { get { return orthographicSize * 2f / Screen.height; } }

        public Vector3 ScreenToWorldPoint( Vector3 p )
        {
            return new Vector3( transform.position.x + ( p.x - Screen.width / 2f ) * UnitsPerPixel, transform.position.y + ( p.y - Screen.height / 2f ) * UnitsPerPixel, 0 );
        }

        public Vector3 WorldToScreenPoint( Vector3 p )
        {
            return new Vector3( ( p.x - transform.position.x ) / UnitsPerPixel + Screen.width / 2f, ( p.y - transform.position.y ) / UnitsPerPixel + Screen.height / 2f, 0 );
        }
    }

    public class BoxCollider2D : Component
    {
        public Vector2 size = new Vector2( 1, 1 );
    }

    public struct RaycastHit2D
    {
        public Transform transform { get; internal set; }

        public static implicit operator bool( RaycastHit2D hit ) { return hit.transform != null; }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Only a point test: the first active BoxCollider2D whose box holds the origin.
        /// </summary>
        public static RaycastHit2D Raycast( Vector2 origin, Vector2 direction )
        {
            foreach( GameObject go in Engine.objects )
            {
                BoxCollider2D box = go.GetComponent<BoxCollider2D>();
                if( box != null && go.activeInHierarchy )
                {
                    Transform t = go.transform;
                    float halfW = box.size.x * t.localScale.x / 2;
                    float halfH = box.size.y * t.localScale.y / 2;
                    if( Math.Abs( origin.x - t.position.x ) <= halfW && Math.Abs( origin.y - t.position.y ) <= halfH )
                    {
                        return new RaycastHit2D { transform = t };
                    }
                }
            }
            return new RaycastHit2D();
        }
    }

    /// <summary>
    /// A blank sprite: only its size in pixels, 100 pixels a unit.
    /// </summary>
    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        public Sprite( float width, float height ) { rect = new Rect( 0, 0, width, height ); }
    }

    public class Renderer : Component
    {
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[ 0 ];

        public int numCapVertices;
        public float startWidth;
        public float endWidth;
        public Color startColor;
        public Color endColor;

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize( ref positions, value ); }
        }

        public void SetPosition( int index, Vector3 position ) { positions[ index ] = position; }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public void PlayOneShot( AudioClip clip ) { Console.WriteLine( "sound: " + clip.name ); }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }

        public TextAsset( string text ) { this.text = text; }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static Dictionary<string, Action> builders = new Dictionary<string, Action>();

        /// <summary>
        /// The host registers how a scene is built, as the editor's scene file would say.
        /// </summary>
        public static void Register( string sceneName, Action build ) { builders[ sceneName ] = build; }

        /// <summary>
        /// Every object not kept by DontDestroyOnLoad leaves the scene, then the scene is built again.
        /// </summary>
        public static void LoadScene( string sceneName )
        {
            foreach( GameObject go in Engine.objects.ToArray() )
            {
                Transform root = go.transform;
                while( root.parent != null )
                {
                    root = root.parent;
                }
                if( !root.gameObject.kept )
                {
                    Object.Destroy( go );
                }
            }
            // The scene is built at once, unlike Unity, which finishes the load in the next frame.
            // A name that was never registered throws KeyNotFoundException here.
            builders[ sceneName ]();
        }
    }
}
