// Host example: does Unity's part for the game's scripts, headless. It builds the scene "GameScene" as
// the editor would, runs frames, passes a player's touches and button presses in and shows what is on
// screen. Commands come one a line on standard input (see README.md); a frame runs after each.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public static class Host
{
    private static Sprite blank = new Sprite( 100, 100 );

    public static void Main()
    {
        Launch();
        string line;
        while( ( line = Console.ReadLine() ) != null )
        {
            Do( line );
        }
    }

    /// <summary>
    /// Sets the screen, loads the scene and runs its first frame, as the player does at launch.
    /// </summary>
    public static void Launch()
    {
        Screen.width = 750;
        Screen.height = 1334;
        SceneManager.Register( "GameScene", BuildGameScene );
        SceneManager.LoadScene( "GameScene" );
        Engine.RunFrame();
    }

    /// <summary>
    /// The scene as the editor saves it: camera, ad objects, sounds, and GameScene with its prefabs,
    /// closed canvases, level label, one line renderer a cell of the largest board and the level file.
    /// </summary>
    private static void BuildGameScene()
    {
        new GameObject( "Main Camera" ).AddComponent<Camera>();
        new GameObject( "Ads" ).AddComponent<Ads>();
        new GameObject( "AdmobRewardedAds" ).AddComponent<AdmobRewardedAds>();
        new GameObject( "RewardAds" ).AddComponent<RewardAds>();
        AudioPlay audio = new GameObject( "AudioPlay" ).AddComponent<AudioPlay>();
        foreach( string clip in new[] { "click", "touch", "found" } )
        {
            typeof( AudioPlay ).GetField( clip + "Clip", BindingFlags.Instance | BindingFlags.NonPublic ).SetValue( audio, new AudioClip { name = clip } );
        }

        // Prefabs are assets, not in play: they wait under an inactive object.
        GameObject prefabs = new GameObject( "Prefabs" );
        prefabs.SetActive( false );
        GameScene game = new GameObject( "GameScene" ).AddComponent<GameScene>();
        game.blockPrefab = Prefab( prefabs, "block" );
        game.bgPrefab = Prefab( prefabs, "cell" );
        new GameObject( "number" ).AddComponent<TextMeshPro>().transform.SetParent( game.bgPrefab.transform );
        game.bgStartPrefabs = new GameObject[ Common.lrColors.Length ];
        for( int i = 0; i < game.bgStartPrefabs.Length; i++ )
        {
            game.bgStartPrefabs[ i ] = Prefab( prefabs, "cellstart" + i );
            game.bgStartPrefabs[ i ].AddComponent<BoxCollider2D>();
        }
        game.endNodePrefab = Prefab( prefabs, "endnode" );
        game.blurCirlcePrefab = Prefab( prefabs, "blurcircle" );

        game.canvasSuccess = Canvas( "canvasSuccess" );
        game.canvasHint = Canvas( "canvasHint" );
        game.canvasGuide = Canvas( "canvasGuide" );
        game.txtLevel = new GameObject( "txtLevel" ).AddComponent<Text>();

        game.lrGroup = new GameObject( "lrGroup" );
        for( int i = 0; i < Common.MED_COL * Common.MED_COL; i++ )
        {
            new GameObject( "lr" + i ).AddComponent<LineRenderer>().transform.SetParent( game.lrGroup.transform );
        }
        game.textAsset = new TextAsset( File.ReadAllText( Path.Combine( AppContext.BaseDirectory, "levels.txt" ) ) );
    }

    private static GameObject Prefab( GameObject holder, string name )
    {
        GameObject go = new GameObject( name );
        go.AddComponent<SpriteRenderer>().sprite = blank;
        go.transform.SetParent( holder.transform );
        return go;
    }

    private static GameObject Canvas( string name )
    {
        GameObject go = new GameObject( name );
        go.SetActive( false );
        return go;
    }

    /// <summary>
    /// Carries out one command, then runs a frame.
    /// </summary>
    public static void Do( string line )
    {
        string[] w = line.Split( ' ', StringSplitOptions.RemoveEmptyEntries );
        string command = w.Length > 0 ? w[ 0 ] : "";
        float seconds;
        if( ( command == "down" || command == "move" ) && w.Length == 3 )
        {
            Touch( w[ 1 ], w[ 2 ], command == "down" );
        }
        else if( command == "up" && w.Length == 1 )
        {
            Input.released = true;
        }
        else if( command == "click" && w.Length == 2 && w[ 1 ].StartsWith( "Btn" ) && typeof( GameScene ).GetMethod( w[ 1 ] ) != null )
        {
            typeof( GameScene ).GetMethod( w[ 1 ] ).Invoke( GameScene.Inst, null );
        }
        else if( command == "wait" && w.Length == 2 && float.TryParse( w[ 1 ], out seconds ) )
        {
            for( int i = 0; i < Math.Round( seconds * 60 ); i++ )
            {
                Engine.RunFrame();
            }
        }
        else if( command == "show" && w.Length == 1 )
        {
            Console.WriteLine( "level " + GameScene.Inst.txtLevel.text + ", open:" + Open( GameScene.Inst.canvasSuccess ) + Open( GameScene.Inst.canvasHint ) + Open( GameScene.Inst.canvasGuide ) );
            Console.Write( Board() );
        }
        else
        {
            Console.WriteLine( "unknown command: " + line );
        }
        Engine.RunFrame();
    }

    private static string Open( GameObject canvas )
    {
        return canvas.activeSelf ? " " + canvas.name : "";
    }

    private static GameObject[ , ] Tiles()
    {
        return (GameObject[ , ])typeof( GameScene ).GetField( "bgInstArr", BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( GameScene.Inst );
    }

    /// <summary>
    /// Puts the finger on the centre of the tile at row r, column c, pressing it or not.
    /// </summary>
    private static void Touch( string r, string c, bool press )
    {
        GameObject[ , ] tiles = Tiles();
        int i, j;
        if( !int.TryParse( r, out i ) || !int.TryParse( c, out j ) || i < 0 || j < 0 || i >= tiles.GetLength( 0 ) || j >= tiles.GetLength( 1 ) )
        {
            Console.WriteLine( "no cell " + r + " " + c + " on this board" );
            return;
        }
        Input.mousePosition = Camera.main.WorldToScreenPoint( tiles[ i, j ].transform.position );
        Input.pressed = press;
    }

    /// <summary>
    /// The board, a line a row: # block, . free tile, S start tile, * covered by the line, or the
    /// number a hint wrote on the tile.
    /// </summary>
    public static string Board()
    {
        GameObject[ , ] tiles = Tiles();
        StringBuilder sb = new StringBuilder();
        for( int i = 0; i < tiles.GetLength( 0 ); i++ )
        {
            for( int j = 0; j < tiles.GetLength( 1 ); j++ )
            {
                GameObject tile = tiles[ i, j ];
                TextMeshPro number = tile.GetComponentInChildren<TextMeshPro>();
                string cell = tile.name.StartsWith( "block" ) ? "#" : !tile.activeSelf ? "*" : number != null && number.text != null ? number.text : tile.name.StartsWith( "cellstart" ) ? "S" : ".";
                sb.Append( cell.PadLeft( 3 ) );
            }
            sb.AppendLine();
        }
        return sb.ToString();
    }
}
