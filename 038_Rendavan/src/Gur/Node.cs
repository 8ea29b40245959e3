/*
 * Builds a tree of named nodes. Each node holds an id, a type, a status flag, an evaluation label
 * that starts as "NE", a value, a path and an ordered list of children. Children are added one at
 * a time and read back in the order they were added. Two recursive methods walk the tree
 * depth-first and indent each level by three spaces: ShowSons writes to the console, and
 * SonsString returns the same layout as text.
 */
using System;
using System.Collections;
using System.Text;
using Evritra.VantageService.Utilities;


namespace Rendavan.Gur
{
    // NODE
    public class Node
    {

        private bool status = true;

        private string eval = "NE";

        private string id;

        private string type;

        private string attribute;

        private string nodeValue;

        private string nodePath;

        /// <summary>
        /// Children are stored under their insertion count as an integer key. SortedList orders those
        /// keys numerically, so children keep their insertion order.
        /// </summary>
        private SortedList sons;


        public Node(string ID, string type)
        {
            this.id = ID;
            this.Type = type;
            this.sons = new SortedList();
        }

        public string Attribute
        {
            get { return this.attribute; }
            set { this.attribute = value; }
        }

        public bool Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        public string Eval
        {
            get { return this.eval; }
            set { this.eval = value; }
        }

        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public string Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public string NodeValue
        {
            get { return this.nodeValue; }
            set { this.nodeValue = value; }
        }

        public string NodePath
        {
            get { return this.nodePath; }
            set { this.nodePath = value; }
        }

        public void AddSon(Node n)
        {
            // The key is the child count before the add, so the keys run 0, 1, 2 in order. Keys
            // never repeat because nothing here removes a child.
            sons.Add(sons.Count, n);
        }

        public int CountSons()
        {
            return sons.Count;
        }

        /// <summary>
        /// Copies the children into a new array in insertion order. Changing the array does not
        /// change the list, but the Node objects in it are shared with this node.
        /// </summary>
        public Node[] GetSons()
        {
            Node [] children = new Node[CountSons()];
            for (int i = 0; i < CountSons(); i++)
            {
                children[i] = (Node)(this.sons.GetByIndex(i));
            }
            return children;
        }

        /// <summary>
        /// i is the depth, which sets the indent, and inf chooses the detail: 0 and 1 print id and
        /// status, 2 adds the value, and 3 adds the value and path. Any other inf prints no line
        /// for this node, but its children are still visited.
        /// </summary>
        public void ShowSons(int i, int inf)
        {
            String tab = "";
            int k = i;
            int sonCount = this.sons.Count;

            while (k > 0)
            {
                tab += "   ";
                k--;
            }
            // Incremented before recursing, so each child is printed one indent deeper. For
            // example, a root shown at depth 0 has its children indented three spaces.
            i++;
            switch (inf)
            {
                case 0:
                    Console.WriteLine(tab + "-{0} ({1})", this.Id, this.Status);
                    break;
                case 1:
                    Console.WriteLine(tab + "-{0} ({1})", this.Id, this.Status);
                    break;
                case 2:
                    Console.WriteLine(tab + "-{0} ({1}), {2}", this.Id, this.Status, this.NodeValue);
                    break;
                case 3:
                    Console.WriteLine(tab + "-{0} ({1}), {2}, {3}", this.Id, this.Status, this.NodeValue, this.NodePath);
                    break;
            }
            for (int j = 0; j < sonCount; j++)
            {
                ((Node)(this.sons.GetByIndex(j))).ShowSons(i, inf);
            }
        }

        /// <summary>
        /// Follows the same depth and inf rules as ShowSons, but writes Eval instead of Status and
        /// returns the lines joined with newlines. Each child's subtree text is appended after its
        /// parent's line.
        /// </summary>
        public string SonsString(int i, int inf)
        {
            String tab = "";
            StringBuilder sb = new StringBuilder();
            Node cursor;
            int k = i;
            int sonCount = this.sons.Count;

            while (k > 0)
            {
                tab += "   ";
                k--;
            }
            i++;
            switch (inf)
            {
                case 0:
                    sb.Append(tab + "-" + this.Id + "(" + this.Eval + ")" + System.Environment.NewLine);
                    break;
                case 1:
                    sb.Append(tab + "-" + this.Id + "(" + this.Eval + ")" + System.Environment.NewLine);
                    break;
                case 2:
                    sb.Append(tab + "-" + this.Id + "(" + this.Eval + "), " + this.NodeValue + System.Environment.NewLine);
                    break;
                case 3:
                    sb.Append(tab + "-" + this.Id + "(" + this.Eval + "), " + this.NodeValue + ", " + this.NodePath+System.Environment.NewLine);
                    break;
            }
            for (int j = 0; j < sonCount; j++)
            {
                cursor=((Node)(this.sons.GetByIndex(j)));
                sb.Append(cursor.SonsString(i, inf));                
            }
            return sb.ToString();
        }
        



    }
}
