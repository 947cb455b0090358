/*
 * Finds a walking route between two tiles with an A*-style search over a grid of nodes built from
 * the map's standable flags. FindPath repeatedly closes the open node with the lowest f cost and
 * expands its eight neighbours, diagonals included. When it reaches the target, it follows parent
 * links back to the start and returns the route as a stack. The open and closed lists are fields
 * that are reset on each call. totalCost then measures a returned path by adding up straight-line
 * step lengths.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pathfinder
{
    private Node[,] nodes;
    private List<Node> openList;
    private List<Node> closedList;
    private MapController map;

    public Pathfinder(MapController map)
    {
        this.map = map;
        // Each node records whether its tile was standable at the moment the pathfinder was built.
        nodes = new Node[map.size.x, map.size.y];

        for (int x = 0; x < map.size.x; x++)
        {
            for (int y = 0; y < map.size.y; y++)
            {
                nodes[x, y] = new Node(new Vector2Int(x, y), map.TileStandable(new Vector2Int(x, y)));
            }
        }
    }

    public Stack<Vector2Int> FindPath(Vector2Int startPos, Vector2Int targetPos)
    {
        // check if start and target standable
        if (!map.TileStandable(startPos) || !map.TileStandable(targetPos)) return null;

        openList = new List<Node>();
        closedList = new List<Node>();

        openList.Add(nodes[startPos.x, startPos.y]);

        // maxCal to stop endless loops, an empty open list when the target cannot be reached
        for (int maxCal = 0; maxCal < 1000 && openList.Count > 0; maxCal++)
        {
            // get lowest F in openList and move to closed
            Node current = GetLowestF(openList);
            Close(current);

            // return path if target is reached
            if (current.pos == targetPos)
            {
                Stack<Vector2Int> path = new Stack<Vector2Int>();
                current = nodes[targetPos.x, targetPos.y];

                path.Push(current.pos);

                // Pushing from the target back to the start leaves the start on top, so popping
                // gives the route in walking order, start first.
                while (current.pos != startPos)
                {
                    current = current.parent;
                    path.Push(current.pos);
                }

                return path;
            }

            // get all neighbours that are not null/already in closed/not walkable
            List<Node> neighbours = new List<Node>();
            foreach (Vector2Int neighbourPos in new Vector2Int[] {
                        new Vector2Int(0, -1), new Vector2Int(0, 1), new Vector2Int(-1, 0), new Vector2Int(1, 0),
                        new Vector2Int(-1, -1), new Vector2Int(-1, 1), new Vector2Int(1, -1), new Vector2Int(1, 1)})
            {
                Vector2Int pos = current.pos + neighbourPos;

                if (pos.x < 0 || pos.x > map.size.x - 1 || pos.y < 0 || pos.y > map.size.y - 1)
                {
                    continue;
                }

                // Every in-bounds neighbour's walkable flag is read from the map again, so tile
                // changes since construction are seen.
                nodes[pos.x, pos.y].walkable = map.TileStandable(pos);
                if (!nodes[pos.x, pos.y].walkable)
                {
                    continue;
                }

                if (closedList.Contains(nodes[pos.x, pos.y]) || openList.Contains(nodes[pos.x, pos.y]))
                {
                    continue;
                }

                neighbours.Add(nodes[pos.x, pos.y]);
            }

            // add neighbours to open and calculate new g and h costs
            foreach (Node neighbour in neighbours)
            {
                neighbour.parent = current;
                // Every step costs 1, diagonal or not. hCost is the squared distance to the
                // target: from (2,3) to (5,7) it is 9 + 16 = 25.
                neighbour.gCost = current.gCost + 1;
                neighbour.hCost = Mathf.Pow(neighbour.pos.x - targetPos.x, 2) + Mathf.Pow(neighbour.pos.y - targetPos.y, 2);

                openList.Add(neighbour);
            }
        }

        return null;
    }

    // calc sum of distance between each pos of stack
    public float totalCost(Stack<Vector2Int> path)
    {
        // Pops the stack it is given, so the path is empty afterwards. A path of (0,0), (1,1),
        // (1,2) costs about 1.414 + 1 = 2.414.
        if (path.Count == 0) return 0;
        Vector2Int previous = path.Pop();
        float cost = 0;
        while (path.Count > 0)
        {
            Vector2Int step = path.Pop();

            cost += Mathf.Sqrt(Mathf.Pow(step.x - previous.x, 2) + Mathf.Pow(step.y - previous.y, 2));

            previous = step;
        }

        return cost;
    }

    private void Close(Node node)
    {
        openList.Remove(node);
        closedList.Add(node);
    }

    private Node GetLowestF(List<Node> list)
    {
        int index = 0;

        for (int i = 0; i < list.Count; i++)
        {
            // Strict less-than keeps the earliest entry when costs tie.
            if (list[i].fCost < list[index].fCost) index = i;
        }
        return list[index];
    }

    /// <summary>
    /// One search cell. fCost is always computed from gCost and hCost and never stored.
    /// </summary>
    private class Node
    {
        public Vector2Int pos;
        public bool walkable;
        public Node parent = null;

        public float gCost = 0;
        public float hCost = 0;

        public Node(Vector2Int pos, bool walkable = true, Node parent = null)
        {
            this.pos = pos;
            this.walkable = walkable;
        }

        public float fCost
        {
            get { return gCost + hCost; }
        }

        public override string ToString()
        {
            return "gCost: " + gCost + " | hCost: " + hCost + " | fCost: " + fCost + " | parent: " + parent + " | pos: " + pos;
        }
    }
}
