/*
 * Computes movement costs over a grid by a recursive depth-first flood from the start cell, run in
 * the constructor, then walks back from the end cell along falling costs to build a path. Map
 * values: 0 is impassable; a positive value is the cost to enter a cell and resets the stride
 * count; a negative value adds its size to the stride count, which must stay below _stride.
 * FullPath builds the path lazily through MarkPath, which also writes a mark value into the
 * caller's map array.
 */
using System;
using System.Drawing;
using System.Collections;


public class SI_PathFind
{
    /// <summary>
    /// 0 means not reached; the start also stays 0, since _discover never writes it.
    /// </summary>
    private int[,] _cost;
    public int[,] CostMap
    {
        get { return _cost; }
    }

    private int[,] _map;
    private int _width;
    private int _height;
    private int _x0;
    private int _y0;
    private int _x1;
    private int _y1;
    private int _stride;

    public SI_PathFind(int[,] map, int x0, int y0, int x1, int y1, int stride)
    {
        _map = map;
        _x0 = x0;
        _y0 = y0;
        _x1 = x1;
        _y1 = y1;
        _stride = stride;

        // The map is indexed [x, y], with the first dimension as width.
        _width = map.GetLength(0);
        _height = map.GetLength(1);

        _cost = new int[_width, _height];

        for (int y = 0; y < _height; y++)
        {
            for (int x = 0; x < _width; x++)
            {
                _cost[x, y] = 0;
            }
        }

        // Floods outward in all four directions from the start, with no stride used yet.
        for (int i = 0; i < 4; i++)
        {
            _discover(x0, y0, i, 0);
        }
    }
    /// <summary>
    /// Directions are 0 up (y-1), 1 right, 2 down, 3 left; an off-grid or unknown direction returns
    /// 0 as impassable and leaves nextX and nextY at x and y.
    /// </summary>
    private int _checkMap(int x, int y, int direction, out int nextX, out int nextY)
    {
        nextX = x;
        nextY = y;

        if (direction == 0)
        {
            //up
            y--;
            if (y < 0)
            {
                return 0;
            }
        }
        else if (direction == 1)
        {
            //right
            x++;
            if (x >= _width)
            {
                return 0;
            }
        }
        else if (direction == 2)
        {
            //down
            y++;
            if (y >= _height)
            {
                return 0;
            }
        }
        else if (direction == 3)
        {
            //left
            x--;
            if (x < 0)
            {
                return 0;
            }
        }
        else
        {
            return 0;
        }

        nextX = x;
        nextY = y;

        return _map[x, y];
    }
    private void _discover(int x, int y, int direction, int strideUsed)
    {
        int nextX, nextY;

        int xCost = _cost[x, y];
        int tileCost = _checkMap(x, y, direction, out nextX, out nextY);

        if (tileCost == 0)
        {
            //impassible
            return;
        }
        if( tileCost < 0)
        {
            //negative space, a crap step
            tileCost = -tileCost;
            // Stride 5 and cells of -2: the first step makes 2, the second 4, and a third would
            // reach 6, at or past 5, so it stops.
            strideUsed = tileCost + strideUsed;

            if (this._stride <= strideUsed)
            {
                return;
            }
        }
        else
        {
            //work out stride
            if (_stride < tileCost + strideUsed)
            {
                return;
            }

            strideUsed = 0;
        }

        int nextCost = _cost[nextX, nextY];
        int myCost = xCost + tileCost;

        // A cell is only re-expanded when the new route is strictly cheaper, which ends the
        // recursion.
        if (nextCost > 0 && nextCost <= myCost)
        {
            //dont overwrite a cheaper route
            return;
        }

        if (nextX == _x0 && nextY == _y0)
        {
            //dont need to overwrite start
            return;
        }

        _cost[nextX, nextY] = myCost;

        // The end cell gets a cost but is not expanded further.
        if (nextX == _x1 && nextY == _y1)
        {
            //dont need to search from end point
            return;
        }

        for (int i = 0; i < 4; i++)
        {
            _discover(nextX, nextY, i, strideUsed);
        }
    }

    /// <summary>
    /// Null means not computed yet; an empty array means MarkPath ran and found no route.
    /// </summary>
    private Point[] _fullPath = null;
    public Point[] FullPath
    {
        get
        {
            if (_fullPath == null)
            {
                // Lazily walks the path, marking the map with int.MinValue.
                MarkPath();
            }

            if (_fullPath == null || _fullPath.Length == 0)
            {
                return null;
            }
            else
            {
                return _fullPath;
            }
        }
    }

    public bool MarkPath()
    {
        return MarkPath(int.MinValue);
    }
    public bool MarkPath(int markValue)
    {
        // Walks from the end toward the start, each step moving to the cheapest neighbour found;
        // if the end was never reached its cost is 0 and no move is found.
        int x = _x1;
        int y = _y1;

        int cost0 = _cost[x, y];

        ArrayList al = new ArrayList();

        while(true)
        {
            int moveX = x;
            int moveY = y;
            
            // Look for any point that is closer to the start than this point
            for (int i = 0; i < 4; i++)
            {
                int nextX, nextY;
                int tileCost = _checkMap(x, y, i, out nextX, out nextY);

                if(tileCost != 0)
                {
                    int testCost = _cost[nextX, nextY];

                    // The start's cost is 0, so it fails the first test and is taken by the second
                    // as soon as the current cell has a positive cost; cost0 then drops to 0 and
                    // no later neighbour can replace it.
                    if ((testCost > 0 && testCost < cost0) || (cost0 > 0 && nextX == _x0 && nextY == _y0))
                    {
                        cost0 = testCost;
                        moveX = nextX;
                        moveY = nextY;
                    }
                }
            }

            // Break if we found the start 
            if (moveX == _x0 && moveY == _y0)
            {
                _map[_x1, _y1] = markValue;
                // Points were gathered end-first; after reversing and appending the end, the path
                // runs from the first step after the start to the end, without the start.
                al.Reverse();
                al.Add(new Point(_x1, _y1));                

                _fullPath = (Point[])(al.ToArray(typeof(Point)));
                return true;
            }

            // No cheaper neighbour means no route; the result is an empty array.
            if (moveX == x && moveY == y)
            {
                // No directions to move
                break;
            }
                
            x = moveX;
            y = moveY;

            // The mark is written into the caller's map, so marked cells stay non-zero and keep
            // counting as passable in later walks.
            _map[x, y] = markValue;
            al.Add(new Point(x, y));
        }
         
        _fullPath = new Point[0];
        return false;
    }
} 
