/*
 * Runs one level of a grid path-drawing puzzle: the player drags from a start cell through
 * adjacent free cells and wins when the path holds as many cells as the level's stored flow path.
 * `Start` reads the current level's line from a text asset via `BoardInfo`, which sizes the grid
 * and fills `cellInfoArr`. `GetPos` then lays out cell centres, and each cell gets a sprite named
 * with its row and column. `Update` turns mouse input into visited cells, and `DrawLR` draws one
 * line segment per step. `CheckResult` ends the level and `GameSuccess` advances the saved level.
 * `cellInfoArr` and `stateVisited` are shared by input handling, neighbour lookup and the random
 * and exhaustive path searches.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

/// <summary>
/// Keeps a single live instance in `Inst`; any later copy destroys its own GameObject in `Awake`.
/// </summary>
public class GameScene : MonoBehaviour
{
    public GameObject blockPrefab;
    public GameObject bgPrefab;

    public GameObject[] bgStartPrefabs;

    public TextAsset textAsset;

    public GameObject lrGroup;
    public GameObject endNodePrefab;
    public GameObject blurCirlcePrefab;

    public GameObject canvasSuccess;
    public GameObject canvasHint;
    public GameObject canvasGuide;

    public Text txtLevel;

    /// <summary>
    /// Placeholder sizes; `BoardInfo` replaces both with the extent of the level's coordinates
    /// before any array is built.
    /// </summary>
    private int MAX_ROW = 4;
    private int MAX_COL = 3;

    private LineRenderer[] lineRenderers;

    /// <summary>
    /// Marks cells already on the player's path (or on a `DFS` walk); `IsValidIndex` rejects these,
    /// so neighbour lists never step back onto the path.
    /// </summary>
    private bool[,] stateVisited;

    /// <summary>
    /// Collects every complete path found by `FindAll`; it is appended to and never cleared here.
    /// </summary>
    private List<List<INDEX>> finalLst = new List<List<INDEX>>();

    /// <summary>
    /// Cell side length in screen pixels, written by `GetPos` through its ref parameter; drag
    /// distances and hit rectangles are measured against it.
    /// </summary>
    private float gDesignWidth = 1f;
    /// <summary>
    /// World-space centre of each cell, indexed [row, column].
    /// </summary>
    private Vector2[,] gPosArr;
    private GameObject[,] bgInstArr;
    private int[,] cellInfoArr;
    private bool touchAllowed = true;

    /// <summary>
    /// The level's stored path; element 0 is the start cell, and its length is the target for
    /// `CheckResult`.
    /// </summary>
    private List<INDEX> flowLst;
    private List<INDEX> visitedLst = new List<INDEX>();
    /// <summary>
    /// Free, unvisited neighbours of the last cell on the path, recomputed after every accepted
    /// step.
    /// </summary>
    private List<INDEX> neighborLst = new List<INDEX>();

    private bool gameEnded;

    private LineRenderer lineRenderer;
    private bool isMouseMoving;
    /// <summary>
    /// Screen position of the centre of the last accepted cell, the origin for drag-distance
    /// checks.
    /// </summary>
    private Vector2 lastPos;
    private float lineWidth = 1f;

    private GameObject startNode;
    private GameObject endNode;
    private GameObject blurCircle;

    private bool hasStarted;

    private List<GameObject> flowInstLst = new List<GameObject>();

    /// <summary>
    /// Index into `bgStartPrefabs` and `Common.lrColors`, so the start cell, the lines and the end
    /// markers share one colour.
    /// </summary>
    private int lrColorIndex;

    public static GameScene Inst;

    void Awake()
    {

        Application.targetFrameRate = 60;

        // An orthographic size of half the screen height divided by 100 makes one world unit span
        // 100 screen pixels.
        Camera.main.orthographicSize = Screen.height / 100f / 2f;

        if( Inst == null )
        {
            Inst = this;
        }
        else if( Inst != this )
        {
            Destroy( gameObject );
        }

    }

    void Start()
    {

        // Must run first: it sets MAX_ROW, MAX_COL, `cellInfoArr` and `flowLst`, which every array
        // and loop below depends on.
        BoardInfo();

        stateVisited = new bool[MAX_ROW, MAX_COL];

        for( int i = 0; i < MAX_ROW; i++ )
        {
            for( int j = 0; j < MAX_COL; j++ )
            {
                stateVisited[ i, j ] = false;
            }
        }

        // Also writes the cell size into `gDesignWidth` before any sprite is scaled with it.
        gPosArr = GetPos( MAX_ROW, MAX_COL, ref gDesignWidth );

        bgInstArr = new GameObject[ MAX_ROW, MAX_COL];
        
        for( int i = 0; i < MAX_ROW; i++ )
        {
            for( int j = 0; j < MAX_COL; j++ )
            {
                if( cellInfoArr[ i, j ] == -1 )
                {
                    bgInstArr[ i, j ] = InstGO( blockPrefab, gPosArr[ i, j ], gDesignWidth * Common.NUM_P, Common.CELL_ZORDER );
                    // Names follow "prefix_row_col" because `BreakName` parses the row and column
                    // back out of a clicked object's name.
                    bgInstArr[ i, j ].name = ("block_" + i + "_" + j);
                }
                else
                {
                    if ( ( i == flowLst[ 0 ].i ) && ( j == flowLst[ 0 ].j ) )
                    {
                        // `Random.Range` with ints excludes the upper bound, so any start prefab
                        // can be picked; `Common.lrColors` needs at least as many entries.
                        var rnd = RndInt( 0, bgStartPrefabs.Length );
                        lrColorIndex = rnd;
                        bgInstArr[ i, j ] = InstGO( bgStartPrefabs[ rnd ], gPosArr[ i, j ], Common.NUM_P * gDesignWidth, Common.CELL_ZORDER );
                        bgInstArr[ i, j ].name = ( "cellstart_" + i + "_" + j );
                    }
                    else
                    {
                        bgInstArr[ i, j ] = InstGO( bgPrefab, gPosArr[ i, j ], gDesignWidth * Common.NUM_P, Common.CELL_ZORDER );
                        bgInstArr[ i, j ].name = ( "cell_" + i + "_" + j );
                    }
                }
            }
        }

        // Scales line width with screen width, e.g. a 1500-pixel-wide screen gives 0.6 * 2 = 1.2
        // world units.
        lineWidth = 0.6f * ( Screen.width / 750f );

        // One line renderer per child of `lrGroup`; `DrawLR` uses renderer n for the n-th step, so
        // a path can have at most this many cells.
        lineRenderers = new LineRenderer[ lrGroup.transform.childCount ];
        for( var i = 0; i < lrGroup.transform.childCount; i++ )
        {
            lineRenderers[ i ] = lrGroup.transform.GetChild( i ).GetComponent<LineRenderer>();
            lineRenderers[ i ].startWidth = lineWidth;
            lineRenderers[ i ].endWidth = lineWidth;
            lineRenderers[ i ].startColor = Common.lrColors[ lrColorIndex ];
            lineRenderers[ i ].endColor = Common.lrColors[ lrColorIndex ];
            // Twice the cell sorting order keeps lines above the cell sprites.
            lineRenderers[ i ].sortingOrder = Common.CELL_ZORDER * 2;
        }

        // Shows the guide once, when the stored first-play flag reads 0, and sets the flag so
        // later loads show the banner instead.
        if( Common.GetInt( Common.KEY_FIRST_PLAY ) == 0 )
        {
            Common.SetInt( Common.KEY_FIRST_PLAY, 1 );
            canvasGuide.SetActive( true );
        }
        else
        {
            Common.ShowBanner();
        }

        Common.CreateAds();
        Common.CreateExtraAds();

    }

    /// <summary>
    /// Parses the current level's line, which has the form "blocks|flow" with comma-separated
    /// "row-col" pairs. The grid is sized from the largest row and column in either list. For
    /// example, "0-1,2-2|0-0,1-0,1-1" gives blocks (0,1) and (2,2) and a 3x3 grid.
    /// </summary>
    private void BoardInfo()
    {
            
        int currBoard = Common.GetInt( Common.CURR_BOARD );
        string[] arrayLines = ReadAllLines( textAsset );

        int currLevel = Common.GetInt( Common.CURR_LEVEL );

        UpdateText( txtLevel, ( currLevel + 1 ).ToString() + "/" + Common.MAX_LEVEL.ToString() );

        Debug.Log( "level : " + ( currLevel + 1 ) );

        // The level number indexes the file's lines directly, so line n of the asset holds level n
        // + 1 as shown in the counter.
        string[] arr = arrayLines[ currLevel ].Split( '|' );

        List<INDEX> blockLst = BreakToIndex( arr[ 0 ] );
        flowLst = BreakToIndex( arr[ 1 ] );

        int max_j = 0;
        int max_i = 0;

        for( int i = 0; i < flowLst.Count; i++ )
        {
            if( flowLst[ i ].i > max_i )
            {
                max_i = flowLst[ i ].i;
            }

            if( flowLst[ i ].j > max_j )
            {
                max_j = flowLst[ i ].j;
            }    
        }

        for( int i = 0; i < blockLst.Count; i++ )
        {
            if( blockLst[ i ].i > max_i )
            {
                max_i = blockLst[ i ].i;
            }

            if( blockLst[ i ].j > max_j )
            {
                max_j = blockLst[ i ].j;
            }    
        }

        MAX_ROW = max_i + 1;
        MAX_COL = max_j + 1;

        cellInfoArr = new int[ MAX_ROW, MAX_COL ];  // 0: available, -1: blocked

        for( int i = 0; i < MAX_ROW; i++ )
        {
            for( int j = 0; j < MAX_COL; j++ )
            {
                cellInfoArr[ i, j ] = 0;
            }
        }

        for( int i = 0; i < blockLst.Count; i++ )
        {
            cellInfoArr[ blockLst[ i ].i, blockLst[ i ].j ] = -1;
        }

    }

    /// <summary>
    /// Turns "1-2,3-0" into [(1,2),(3,0)]; `int.Parse` throws on any malformed pair or an empty
    /// string.
    /// </summary>
    private List<INDEX> BreakToIndex( string s )
    {

        List<INDEX> _lst = new List<INDEX>();

        string[] arr = s.Split( ',' );

        for( int i = 0; i < arr.Length; i++ )
        {
            string[] arr2 = arr[ i ].Split( '-' );

            _lst.Add( new INDEX( int.Parse( arr2[ 0 ] ), int.Parse( arr2[ 1 ] ) ) );
        }

        return _lst;

    }

    /// <summary>
    /// Restores the board for another attempt. Free cells hidden by `DrawLR` are shown again and
    /// the circle and node markers are destroyed. Every line renderer is emptied, and the visited
    /// list and flags are cleared so the start cell can be pressed again.
    /// </summary>
    private void ResetDraw()
    {

        for( int i = 0; i < MAX_ROW; i++ )
        {
            for( int j = 0; j < MAX_COL; j++ )
            {
                if( cellInfoArr[ i, j ] == 0 )
                {
                    bgInstArr[ i, j ].SetActive( true );
                }
            }
        }

        if( blurCircle != null )
        {
            Destroy( blurCircle );
        }

        if( startNode != null )
        {
            Destroy( startNode );
        }

        if( endNode != null )
        {
            Destroy( endNode );
        }

        for( var i = 0; i < lineRenderers.Length; i++ )
        {
            lineRenderers[ i ].positionCount = 0;
        }

        visitedLst.Clear();

        ResetState();

        hasStarted = false;

    }

    /// <summary>
    /// Shuffles in place by swapping the row and column values of random pairs, Count * 0.75 times.
    /// For example, 8 entries give 6 swaps; a pair may pick the same index twice.
    /// </summary>
    private void MessLst( List<INDEX> lst )
    {

        for( int i = 0; i < lst.Count * 0.75f; i++ )
        {
            int index1 = RndInt( 0, lst.Count );
            int index2 = RndInt( 0, lst.Count );

            int temp_i = lst[ index1 ].i;
            int temp_j = lst[ index1 ].j;
      
            lst[ index1 ].i = lst[ index2 ].i;
            lst[ index1 ].j = lst[ index2 ].j;

            lst[ index2 ].i = temp_i;
            lst[ index2 ].j = temp_j;
        }
    }

    /// <summary>
    /// Copies every entry into a fresh INDEX, so later changes to the copy leave the source list
    /// untouched.
    /// </summary>
    private List<INDEX> CreateNewLst( List<INDEX> lst )
    {
        List<INDEX> _ret = new List<INDEX>();

        for( int i = 0; i < lst.Count; i++ )
        {
            _ret.Add( new INDEX( lst[ i ].i, lst[ i ].j ) );
        }

        return _ret;
    }

    private bool IsSameIndex( INDEX src, INDEX des )
    {
        if( ( src.i == des.i ) && ( src.j == des.j ) )
            return true;
        else
            return false;
    }

    /// <summary>
    /// Enumerates all simple paths from src to des into `finalLst`, then returns a random one with
    /// exactly `length` cells. If none has that length it returns an empty list.
    /// </summary>
    private List<INDEX> Find( INDEX src, INDEX des, int length )
    {
        List<INDEX> _lst = new List<INDEX>();

        FindAll( _lst, src, des );

        List<int> possibleIndex = new List<int>();
        for( int i = 0; i < finalLst.Count; i++ )
        {
            if( finalLst[ i ].Count == length )
            {
                possibleIndex.Add( i );
            }
        }

        if( possibleIndex.Count > 0 )
        {
            Debug.Log( "path found." );

            return finalLst[ possibleIndex[ RndInt( 0, possibleIndex.Count ) ] ];
        }
        else
        {
            return new List<INDEX>();
        }

    }

    /// <summary>
    /// Depth-first enumeration. Each call copies the path so far, appends src, and either records
    /// the copy on reaching des or recurses into every neighbour not yet on this path. The number
    /// of paths, and the time taken, can grow very fast with grid size.
    /// </summary>
    private void FindAll( List<INDEX> path, INDEX src, INDEX des )
    {

        List<INDEX> _arr = CreateNewLst( path );
        _arr.Add( new INDEX( src.i, src.j ) );

        if( IsSameIndex( src, des ) )
        {
            finalLst.Add( _arr );
        }
        else
        {

            List<INDEX> _neighbor = GetNeighbor( src, _arr );

            for( int i = 0; i < _neighbor.Count; i++ )
            {
                FindAll( _arr , _neighbor[ i ], des );
            }
        }

    }

    /// <summary>
    /// Filters the free neighbours of src further by removing any already in lst, so one branch of
    /// `FindAll` never revisits its own cells.
    /// </summary>
    private List<INDEX> GetNeighbor( INDEX src, List<INDEX> lst )
    {

        List<INDEX> _ret = GetNeighborLst( src.i, src.j );

        for( int i = 0; i < _ret.Count; )
        {
            if( IsInLst( _ret[ i ], lst ) )
            {
                _ret.RemoveAt( i );
            }
            else
            {
                i++;
            }
        }

        return _ret;

    }

    private bool IsInLst( INDEX _index, List<INDEX> lst )
    {
        bool _ret = false;

        for( int i = 0; i < lst.Count; i++ )
        {
            if( IsSameIndex( _index, lst[ i ] ) )
            {
                _ret = true;
                break;
            }
        }

        return _ret;
    }

    /// <summary>
    /// The inverse of `BreakToIndex`: [(0,0),(1,0)] becomes "0-0,1-0", and an empty list gives an
    /// empty string.
    /// </summary>
    private string MakeStr( List<INDEX> lst )
    {
        string _s = string.Empty;

        for( int i = 0; i < lst.Count; i++ )
        {
            if( i == 0 )
            {
                _s = lst[ i ].i + "-" + lst[ i ].j;   
            }
            else
            {
                _s += "," + lst[ i ].i + "-" + lst[ i ].j;
            }
        }

        return _s;

    }

    /// <summary>
    /// Picks a random free cell on the outer border. Corner cells are added by both a row scan and
    /// a column scan, so they are twice as likely. With no free border cell, indexing the empty
    /// list throws.
    /// </summary>
    INDEX RndSource2()
    {

        List<INDEX> list = new List<INDEX>();

        int row = 0;
        int col = 0;

        col = 0;

        for( ; col < MAX_COL; col++ )
        {
            if( cellInfoArr[ row, col ] == 0 )
            {
                list.Add( new INDEX( row, col ) );
            }
        }

        row = MAX_ROW - 1;
        col = 0;

        for( ; col < MAX_COL; col++ )
        {
            if( cellInfoArr[ row, col ] == 0 )
            {
                list.Add( new INDEX( row, col ) );
            }
        }

        col = 0;
        row = 0;
        for( ; row < MAX_ROW; row++ )
        {
            if( cellInfoArr[ row, col ] == 0 )
            {
                list.Add( new INDEX( row, col ) );
            }
        }

        col = MAX_COL - 1;
        row = 0;

        for( ; row < MAX_ROW; row++ )
        {
            if( cellInfoArr[ row, col ] == 0 )
            {
                list.Add( new INDEX( row, col ) );
            }
        }

        return list[ RndInt( 0, list.Count ) ];

    }

    /// <summary>
    /// Picks uniformly among all free cells; it throws when none is free.
    /// </summary>
    INDEX RndSource()
    {

        List<INDEX> list = GetAvailCell( MAX_ROW, MAX_COL );

        return list[ RndInt( 0, list.Count ) ];

    }

    /// <summary>
    /// Writes step numbers onto the cells of lst, starting with 1 at lst[1], so the start cell
    /// stays unnumbered. Each cell's prefab must carry a TextMeshPro child, which is lifted above
    /// the cell sprite.
    /// </summary>
    private void ShowLine( List<INDEX> lst )
    {

        int index = 1;

        for( int i = 1; i < lst.Count; i++ )
        {
            int _i = lst[ i ].i;
            int _j = lst[ i ].j;

            var textMesh = bgInstArr[ _i, _j ].GetComponentInChildren<TextMeshPro>();

            textMesh.text = index.ToString();

            bgInstArr[ _i, _j ].GetComponentInChildren<TextMeshPro>().sortingOrder = Common.CELL_ZORDER + 1;
            
            index++;
        }

    }

    /// <summary>
    /// Turns `num` distinct random free cells into blocks and returns them. Removing each pick from
    /// the candidate list prevents duplicates, and `num` must not exceed the number of free cells.
    /// </summary>
    private List<INDEX> RndBlocks( int num )
    {

        List<INDEX> _ret = new List<INDEX>();

        List<INDEX> _availLst = GetAvailCell( MAX_ROW, MAX_COL );

        for( int i = 0; i < num; i++ )
        {

            int index = RndInt( 0, _availLst.Count );

            cellInfoArr[ _availLst[ index ].i, _availLst[ index ].j ] = -1;
            _ret.Add( new INDEX( _availLst[ index ].i, _availLst[ index ].j ) );

            _availLst.RemoveAt( index );

        }

        return _ret;

    }

    private List<INDEX> GetAvailCell( int row, int col )
    {
        List<INDEX> list = new List<INDEX>();

        for( int i = 0; i < row; i++ )
        {
            for( int j = 0; j < col; j++ )
            {
                if( cellInfoArr[ i, j ] == 0 )
                {
                    list.Add( new INDEX( i, j ) );
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Finds the first cell whose screen square of side `gDesignWidth`, centred on the cell,
    /// contains pos. Both loops are exited on a hit.
    /// </summary>
    private bool IsTouchValid( Vector2 pos, ref int _i, ref int _j )
    {
        bool _ret = false;

        for( var i = 0; i < MAX_ROW; i++ )
        {
            for( var j = 0; j < MAX_COL; j++ )
            {
                Vector2 _pos = Camera.main.WorldToScreenPoint( gPosArr[ i, j ] );
                float blockSize = gDesignWidth;
                Rect rt = new Rect( _pos.x - blockSize / 2, _pos.y - blockSize / 2, blockSize, blockSize );

                if( rt.Contains( pos ) )
                {
                    _ret = true;
                    _i = i;
                    _j = j;
                    break;
                }
            }

            if( _ret )
                break;
        }

        return _ret;

    }

    /// <summary>
    /// Same square test as `PosCheck`, but over every cell and with side NUM_P * `gDesignWidth`. It
    /// returns (-1,-1) when no cell contains the point.
    /// </summary>
    private INDEX ScanPos( Vector2 currPos )
    {
        INDEX _ret = new INDEX( -1, -1 );

        for( var i = 0; i < MAX_ROW; i++ )
        {
            for( var j = 0; j < MAX_COL; j++ )
            {
                Vector2 pos = Camera.main.WorldToScreenPoint( gPosArr[ i, j ] );
                float blockSize = Common.NUM_P * gDesignWidth;
                Rect rt = new Rect( pos.x - blockSize / 2, pos.y - blockSize / 2, blockSize, blockSize );

                if( rt.Contains( currPos ) )
                {
                    _ret.i = i;
                    _ret.j = j;
                    break;
                }
            }
        }

        return _ret;
    }

    void Update()
    {
        if( touchAllowed )
        {
            // A press on a collider can only start a path, and only on the flow's start cell; a
            // press elsewhere after starting can resume dragging from the path's last cell.
            if( Input.GetMouseButtonDown( 0 ) )
            {
                RaycastHit2D hit = Physics2D.Raycast( Camera.main.ScreenToWorldPoint( Input.mousePosition ), Vector2.zero);
                if( hit )
                {

                    int _i = -1; int _j = -1;
                    // The hit object's name, such as "cellstart_2_1", gives row 2 and column 1.
                    BreakName( hit.transform.name, ref _i, ref _j );

                    if( ( _i == flowLst[ 0 ].i ) && ( _j == flowLst[ 0 ].j ) && ( hasStarted == false ) )
                    {
                        hasStarted = true;

                        Common.TouchSound();

                        stateVisited[ _i, _j ] = true;
                        visitedLst.Add( new INDEX( _i, _j ) );

                        DrawLR( visitedLst );

                        neighborLst = GetNeighborLst( _i, _j );
                        lastPos = Camera.main.WorldToScreenPoint( gPosArr[ _i, _j ] );
                        isMouseMoving = true;
                    }

                }
                else
                {
                    if( hasStarted == true )
                    {
                        // A press that hits no collider is matched against cell squares instead.
                        INDEX clickedIndex = ScanPos( Input.mousePosition );

                        if( clickedIndex.i > -1 )
                        {

                            Debug.Log( clickedIndex.i + " - " + clickedIndex.j );

                            int size = visitedLst.Count;

                            // Only the last visited cell resumes the drag; a press on any earlier
                            // cell is ignored.
                            if( ( clickedIndex.i == visitedLst[ size - 1 ].i ) && ( clickedIndex.j == visitedLst[ size - 1 ].j ) )
                            {
                                neighborLst = GetNeighborLst( clickedIndex.i, clickedIndex.j );
                                lastPos = Camera.main.WorldToScreenPoint( gPosArr[ clickedIndex.i, clickedIndex.j ] );
                                isMouseMoving = true;
                            }

                        }

                    }
                }
                
            }

            if( isMouseMoving )
            {

                Vector2 pos = Input.mousePosition;
                float _d = Vector2.Distance( pos, lastPos );

                // Accepts a step only once the pointer is more than half a cell and less than a
                // cell diagonal (side times √2) from the last centre. For example, with a
                // 200-pixel cell that is between 100 and about 283 pixels.
                if( ( _d > gDesignWidth / 2 ) && ( _d < gDesignWidth * 1.4142f ) )
                {
                    // Only cells from `neighborLst` can be hit, so each step is orthogonal, free
                    // and unvisited.
                    INDEX _index = PosCheck( pos, neighborLst );
                    if( _index.i > -1 )
                    {

                        Common.TouchSound();

                        stateVisited[ _index.i, _index.j ] = true;
                        visitedLst.Add( _index );

                        DrawLR( visitedLst );

                        lastPos = Camera.main.WorldToScreenPoint( gPosArr[ _index.i, _index.j ] );
                        // The next step's candidates come from the newly reached cell;
                        // `IsValidIndex` already excludes the cells marked visited.
                        neighborLst.Clear();
                        neighborLst = GetNeighborLst( _index.i, _index.j);
                    }
                }

            }

            if( Input.GetMouseButtonUp( 0 ) )
            {

                if( hasStarted )
                {

                    isMouseMoving = false;

                    Vector2 pos = Input.mousePosition;
                    float _d = Vector2.Distance( pos, lastPos );

                    // On release the upper bound is one cell width rather than the diagonal, so a
                    // final partial drag is added only if it clearly reaches the neighbour.
                    if( ( _d > gDesignWidth / 2 ) && ( _d < gDesignWidth ) )
                    {
                        INDEX _index = PosCheck( pos, neighborLst );
                        if( _index.i > -1 )
                        {

                            Common.TouchSound();

                            stateVisited[ _index.i, _index.j ] = true;
                            visitedLst.Add( _index );

                            DrawLR( visitedLst );
                        }                    
                    }

                    // Runs on every release after starting; a short path only logs, and the player
                    // can press the last cell to keep going.
                    CheckResult();

                }

            }
        }
    }

    /// <summary>
    /// Returns the first cell in `_neighborLst` whose square of side NUM_P * `gDesignWidth`
    /// contains currPos. It returns (-1,-1) if none does.
    /// </summary>
    private INDEX PosCheck( Vector2 currPos, List<INDEX> _neighborLst )
    {

        INDEX _ret = new INDEX( -1, -1 );

        for( var i = 0; i < _neighborLst.Count; i++ )
        {
            int _i = _neighborLst[ i ].i;
            int _j = _neighborLst[ i ].j;

            Vector2 pos = Camera.main.WorldToScreenPoint( gPosArr[ _i, _j ] );
            float blockSize = Common.NUM_P * gDesignWidth;
            Rect rt = new Rect( pos.x - blockSize / 2, pos.y - blockSize / 2, blockSize, blockSize );

            if( rt.Contains( currPos ) )
            {
                _ret.i = _i;
                _ret.j = _j;
                break;
            }   
        }

        return _ret;

    }

    /// <summary>
    /// Expects at least three '_' separated parts with integer row and column; any other name
    /// throws.
    /// </summary>
    private void BreakName( string _name, ref int i, ref int j )
    {

        string[] arr = _name.Split( '_' );

        i = int.Parse( arr[ 1 ] );
        j = int.Parse( arr[ 2 ] );

    }

    private GameObject InstBlurCircle( GameObject _go, int i, int j )
    {

        return InstGO( _go , gPosArr[ i, j ], 1.5f * gDesignWidth, Common.CELL_ZORDER + 2 );

    }

    /// <summary>
    /// Draws only the newest step. The first cell gets a point, a circle and a start node, and each
    /// later cell gets a two-point segment from the previous cell on renderer Count - 1. Each
    /// reached cell's sprite is hidden, and the circle moves to the path's head.
    /// </summary>
    private void DrawLR( List<INDEX> lst )
    {

        if( lst.Count == 1 )
        {

            blurCircle = InstBlurCircle( blurCirlcePrefab, lst[ 0 ].i, lst[ 0 ].j );

            int index = lst.Count - 1;

            lineRenderers[ index ].positionCount = 1;
            lineRenderers[ index ].numCapVertices = 30;
            lineRenderers[ index ].SetPosition( 0, gPosArr[ lst[ 0 ].i, lst[ 0 ].j ] );   

            startNode = InstEndNode( endNodePrefab, lst[ 0 ].i, lst[ 0 ].j );

            bgInstArr[ lst[ 0 ].i, lst[ 0 ].j ].SetActive( false );

        }
        else if( lst.Count >= 2 )
        {

            if( blurCircle != null )
            {
                Destroy( blurCircle );
            }

            int index = lst.Count - 1;

            int index2 = lst.Count - 1 - 1;
            int index3 = lst.Count - 1;

            blurCircle = InstBlurCircle( blurCirlcePrefab, lst[ index3 ].i, lst[ index3 ].j );

            lineRenderers[ index ].positionCount = 2;
            lineRenderers[ index ].numCapVertices = 30;
            lineRenderers[ index ].SetPosition( 0, gPosArr[ lst[ index2 ].i, lst[ index2 ].j ] );
            lineRenderers[ index ].SetPosition( 1, gPosArr[ lst[ index3 ].i, lst[ index3 ].j ] );  

            bgInstArr[ lst[ index3 ].i, lst[ index3 ].j ].SetActive( false );

        }

    }

    private Vector2 ScrToWorldSpace( Vector2 pos )
    {

        return Camera.main.ScreenToWorldPoint( pos );

    }

    private GameObject InstEndNode( GameObject _go, int i, int j )
    {

        GameObject _ret = InstGO( _go, gPosArr[ i, j ], Common.NUM_P * gDesignWidth, Common.CELL_ZORDER );
        _ret.GetComponent<SpriteRenderer>().color = Common.lrColors[ lrColorIndex ];
        
        return _ret;

    }

    private void ScaleUp( GameObject _go )
    {

        if( _go != null )
        {

            // Grows the object to three cell widths over 0.1 s and destroys it when the tween
            // completes.
            float _scale = 3f * gDesignWidth / _go.GetComponent<SpriteRenderer>().sprite.rect.width;

            _go.transform.DOScale( _scale, 0.1f ).OnComplete( () => {
                Destroy( _go );
            } );

        }

    }

    /// <summary>
    /// Success compares only the number of cells. For example, 6 visited against a 6-cell flow
    /// passes even if the cells differ from `flowLst`. On success input is locked, an end node
    /// marks the last cell and the success screen follows after 2 s.
    /// </summary>
    private void CheckResult()
    {

        Debug.Log( visitedLst.Count + " vs. " + flowLst.Count );

        ScaleUp( blurCircle );

        if( visitedLst.Count == flowLst.Count )
        {

            Common.RightSound();

            Debug.Log( "Passed." );
            endNode = InstEndNode( endNodePrefab, visitedLst[ visitedLst.Count - 1 ].i, visitedLst[ visitedLst.Count - 1 ].j );

            touchAllowed = false;

            StartCoroutine( GameSuccess( 2f ) );


        }
        else
        {
            Debug.Log( "Need to try again." );
        }

    }

    /// <summary>
    /// Marks every cell free again, removing all blocks.
    /// </summary>
    private void ResetCells()
    {
        for( int i = 0; i < MAX_ROW; i++ )
        {
            for( int j = 0; j < MAX_COL; j++ )
            {
                cellInfoArr[ i, j ] = 0;
            }
        }
    }

    private void ResetState()
    {

        for( var i = 0; i < MAX_ROW; i++ )
        {
            for( var j = 0; j < MAX_COL; j++ )
            {
                stateVisited[ i, j ] = false;
            }
        }

    }

    /// <summary>
    /// Random walk of at most `length` cells from (_i,_j). At each step neighbours are tried in
    /// random order and already-visited ones are dropped. The walk stops early at a dead end, so
    /// the result can be shorter than requested. It leaves its cells marked in `stateVisited` for
    /// the caller to clear.
    /// </summary>
    private List<INDEX> DFS( int _i, int _j, int length )
    {
        List<INDEX> _ret = new List<INDEX>();

        _ret.Add( new INDEX( _i, _j ) );
        stateVisited[ _i, _j ] = true;

        List<INDEX> neighborLst = GetNeighborLst( _i, _j );

        for( int k = 1; k < length; k++ )
        {

            if( neighborLst.Count == 0 )
            {
                break;
            }
            else
            {

                bool found = false;
                int x = neighborLst.Count;

                for( int i = 0; i < x; i++ )
                {

                    int index2 = RndInt( 0, neighborLst.Count );
                    int _i2 = neighborLst[ index2 ].i;
                    int _j2 = neighborLst[ index2 ].j;

                    if( !stateVisited[ _i2, _j2 ] )
                    {
                        stateVisited[ _i2, _j2 ] = true;
                        _ret.Add( new INDEX( _i2, _j2 ) );
                        neighborLst.Clear();
                        neighborLst = GetNeighborLst( _i2, _j2 );

                        found = true;
                        break;
                    }
                    else
                    {
                        neighborLst.RemoveAt( index2 );
                    }
                }

                if( found == false )
                    break;
                    
            }

        }

        

        return _ret;
    }

    /// <summary>
    /// Returns, in up, down, left, right order, those orthogonal neighbours that are inside the
    /// grid, free and unvisited.
    /// </summary>
    private List<INDEX> GetNeighborLst( int i, int j )
    {

        List<INDEX> _localList = new List<INDEX>();

        if( IsValidIndex( i - 1, j ) )
        {
            _localList.Add( new INDEX( ( i - 1 ), j ) );
        }

        if( IsValidIndex( i + 1, j ) )
        {
            _localList.Add( new INDEX( ( i + 1 ), j ) );
        }

        if( IsValidIndex( i, j - 1 ) )
        {
            _localList.Add( new INDEX( i, ( j - 1 ) ) );
        }

        if( IsValidIndex( i, j + 1 ) )
        {
            _localList.Add( new INDEX( i, ( j + 1 ) ) );
        }

        return _localList;

    }

    private bool IsValidIndex( int i, int j )
    {

        bool _ret = ( i >= 0 ) && ( i < MAX_ROW ) && ( j >= 0 ) && ( j < MAX_COL );
        if( _ret )
        {
            if( cellInfoArr[ i, j ] == 0 )
            {
                if( !stateVisited[ i, j ] )
                {
                    _ret = true;
                }
                else
                {
                    _ret = false;
                }
            }
            else
            {
                _ret = false;
            }
        }

        return _ret;

    }

    /// <summary>
    /// Integer `Random.Range` excludes `end`, so RndInt(0, 3) yields 0, 1 or 2.
    /// </summary>
    private int RndInt( int start, int end )
    {
        return UnityEngine.Random.Range( start, end );
    }

    /// <summary>
    /// Spawns the prefab at pos and scales it by the wanted width over the sprite's pixel width, so
    /// the sprite is sized relative to `dw`. It also sets the draw order.
    /// </summary>
    GameObject InstGO( GameObject _go, Vector2 pos, float dw, int zorder )
    {

        GameObject _ret = Instantiate( _go, pos, Quaternion.identity );

        float _scale = dw / _ret.GetComponent<SpriteRenderer>().sprite.rect.width;

        _ret.transform.localScale = new Vector2( _scale, _scale );

        _ret.GetComponent<SpriteRenderer>().sortingOrder = zorder;

        return _ret;

    }

    /// <summary>
    /// Lays out cell centres in screen space and converts them to world space. The cell width is
    /// the screen width minus the SIDE_P share, divided by at least MED_COL columns. It is capped
    /// so a full row is no wider than WIDTH_LIMIT_P of the screen height. The grid is centred
    /// horizontally, and vertically around CENTER_R of the screen height.
    /// </summary>
    Vector2[ , ] GetPos( int numRow, int numCol, ref float dw )
    {

        Vector2[ , ] _ret = new Vector2[ numRow, numCol ];

        int standardCol = Common.MED_COL;
        if( standardCol < numCol )
        {
            standardCol = numCol;
        }

        float blockW = ( 1.0f - Common.SIDE_P ) * Screen.width / standardCol;

        if( ( blockW * standardCol ) > ( Screen.height * Common.WIDTH_LIMIT_P ) )
        {
            blockW = Screen.height * Common.WIDTH_LIMIT_P / standardCol;
        }

        dw = blockW;

        float startX = ( Screen.width - blockW * numCol ) * 0.5f;

        // With 4 rows this starts 2.5 cells above the centre line, so after the first decrement
        // row 0 sits 1.5 cells above it and row 3 sits 1.5 below.
        float startY = Screen.height * Common.CENTER_R + blockW * ( numRow / 2f );

        startY = startY + blockW / 2;

        for( int i = 0; i < numRow; i++ )
        {
            startY -= blockW;
            // Starting half a cell left of `startX` puts the first column's centre half a cell
            // right of it after the first increment.
            float x = startX - ( blockW / 2 );

            for( int j = 0; j < numCol; j++ )
            {
                
                x += blockW;

                var wPos = Camera.main.ScreenToWorldPoint( new Vector2( x, startY ) );

                _ret[ i, j ] = wPos;

            }
        }
     
        return _ret;

    }

    public void BtnNewClick()
    {
        SceneManager.LoadScene( "GameScene" );
    }

    private void WriteToFile( string path, string s )
    {

        // Opens with append false, so any existing file is overwritten.
        StreamWriter _writer = new StreamWriter( path, false );
        _writer.WriteLine( s );
        _writer.Close();

    }

    private string[] ReadAllLines( TextAsset textFile )
    {

        // Splitting on '\n' and stripping '\r' handles both LF and CRLF files; a trailing newline
        // leaves an empty last entry.
        string[] arr = textFile.text.Split('\n');

        for( int i = 0; i < arr.Length; i++ )
        {
            arr[ i ] = arr[ i ].Replace("\n", string.Empty).Replace("\r", string.Empty);
        }

        return arr;

    }

    public void BtnReplayClick()
    {
        Common.ClickSound();
        ResetDraw();
    }

    public void BtnRateClick()
    {
        Common.ClickSound();
        Common.Rate();
    }

    /// <summary>
    /// `GameSuccess` has already advanced the saved level, so stepping back one, wrapping 0 to
    /// MAX_LEVEL - 1, reloads the level just won.
    /// </summary>
    public void BtnReplaySSClick()
    {
        Common.ClickSound();
        int currLevel = Common.GetInt( Common.CURR_LEVEL );
        int prevLevel = currLevel - 1;
        if( prevLevel < 0 )
        {
            prevLevel = Common.MAX_LEVEL - 1;
        }
        Common.SetInt( Common.CURR_LEVEL, prevLevel );

        SceneManager.LoadScene( "GameScene" );
    }

    public void BtnNextClick()
    {
        Common.ClickSound();
        // The saved level was advanced on success, so reloading the scene opens the next level.
        SceneManager.LoadScene( "GameScene" );           
    }

    IEnumerator GameSuccess( float waitTime )
    {

        yield return new WaitForSeconds( waitTime );

        canvasSuccess.SetActive( true );

        int currLevel = Common.GetInt( Common.CURR_LEVEL );
        // Levels wrap: after the last one the saved level returns to 0.
        if( currLevel < ( Common.MAX_LEVEL - 1 ) )
        {
            currLevel++;
        }
        else
        {
            currLevel = 0;
        }

        Common.SetInt( Common.CURR_LEVEL, currLevel );

        Common.HideBanner();

        // Shows an interstitial on roughly one win in three.
        if( RndInt( 0, 3 ) == 0 )
        {
            Common.ShowAds();
        }

    }

    public void BtnBackClick()
    {
        Common.ClickSound();
    }

    private void UpdateText( Text txt, string valTxt )
    {
        txt.text = valTxt;
    }

    public void BtnHintClick()
    {
        Common.ClickSound();
        canvasHint.SetActive( true );
        Common.HideBanner();
        Common.ShowExtraAds();
    }

    public void BtnCloseClick()
    {
        Common.ClickSound();
        canvasHint.SetActive( false );
        Common.ShowBanner();
        Common.CreateExtraAds();
    }

    public void BtnReward()
    {
        Common.ClickSound();
        Common.CallReward();
    }

    /// <summary>
    /// Shows the stored solution by numbering its cells on the board.
    /// </summary>
    public void RewardSuccess()
    {
        ShowLine( flowLst );
        canvasHint.SetActive( false );
        Common.ShowBanner();
        Common.CreateExtraAds();
    }

    public void BtnGotIt()
    {
        Common.ClickSound();

        canvasGuide.SetActive( false );

        Common.ShowBanner();
    }

    public void BtnHelpClick()
    {
        Common.ClickSound();
        canvasGuide.SetActive( true );
        Common.HideBanner();
    }

    
}
