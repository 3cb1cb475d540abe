/*
 * A tree node holding an id, a type, a value, a path and two state fields, with its children kept
 * in insertion order. ShowSons prints the subtree to the console and SonsString returns the same
 * layout as text. Both recurse depth-first and indent three spaces per level. ShowSons shows
 * Status while SonsString shows Eval.
 */
using System;
using System.Text;
using System.Collections;

namespace Rendavan.Gur
{
	public class Node
	{
		private string id;
		private string nodeValue;
		private string nodePath;
		/// <summary>
		/// Children are keyed by their insertion index.
		/// </summary>
		private SortedList sons;
		
		private string type = null;
		/// <summary>
		/// Every new node starts with Status true and Eval "NE".
		/// </summary>
		private bool status = true;
		//valores posibles:
		// NE, True, False
		private string eval = "NE";
		
		// * indica que lo debe volver a ejecutar
		private string attribute = null;

		/// <summary>
		/// The child list is created here, so AddSon, CountSons and GetSons never see it null.
		/// NodeValue and NodePath stay null until they are set.
		/// </summary>
		public Node ( string ID,string type )
		{
			id=ID;
			Type=type;
			sons= new SortedList(); 
		}
		
		/**
		 * Getters & Setters
		 */
		public string Attribute
		{
			get{ return attribute; }
			set{ attribute = value; }
		}
		
		public bool Status
		{
			get{ return status; }
			set{ status = value; }
		}
		
		public string Eval
		{
			get{ return eval; }
			set{ eval = value; }
		}
		
		public string Id
		{
			get{ return id; }
			set{ id = value; }
		}
		public string Type
		{
			get{ return type; }
			set{ type = value; }
		}
	 
		//Agregar un Hijo
		public void AddSon(Node n)
		{
			// Count before the add is the next free key, so keys run 0, 1, 2 with no gaps. That
			// lets the other methods read child k with GetByIndex(k).
			int index = sons.Count;
			// Keys are numbers, so SortedList keeps the children in insertion order.
			sons.Add( index , n);
		}
   
 
		//Numero de hijos de un nodo
		public int  CountSons()
		{ return sons.Count; }
		
		/// <summary>
		/// Copies the children into an array in insertion order.
		/// </summary>
		public Node[] GetSons()
		{
			Node[] sonsArray;
  
			// A node with no children gives a zero-length array, not null.
			sonsArray = new Node[this.CountSons()];
			
			for(int i = 0; i < this.CountSons(); i++)
			{ 
				sonsArray[i] = (Node) sons.GetByIndex(i);
			}
		
			return sonsArray;	
		}
			
		public string NodeValue
		{
			get
			{
				return nodeValue;
			}
			set
			{
				nodeValue=value;
			}
		}
		
		
		public string NodePath
		{
			get{ return nodePath; }
			set{ nodePath = value; }
		}
		
		//Imprime informacion del nodo
		public void Show()
		{
			Console.WriteLine(
				Id   + 
				"->" + 
				Type + 
				", " + 
				Status + 
				", "+ 
				NodeValue +
				", " +
				NodePath); 
		}
		
		/// <summary>
		/// i is the depth, which sets the indent, and inf sets the detail. Values 0 and 1 print the
		/// id and Status, 2 adds the value and 3 adds the path. Any other inf prints nothing for
		/// this node but still visits its children. A node at depth 2 gets six spaces.
		/// </summary>
		public void ShowSons(int i ,int inf) 
		{
			string spaces = "";
			
			Node son;
			
			for(int depth = i ; depth > 0 ; depth--)
				spaces = spaces + "   ";
			
	

			// Children are printed one level deeper than this node.
			i++;
			
			switch(inf)
			{
				case 0:
				case 1:
					Console.WriteLine(spaces + "-{0} ({1})" ,Id , Status );
					break;
				case 2:
					Console.WriteLine(spaces + "-{0} ({1}), {2}" , Id , Status, NodeValue );
					break;
				case 3:
					Console.WriteLine(spaces + "-{0} ({1}), {2}, {3}" , Id , Status, NodeValue , NodePath);
					break;
			}
			int sizeArray = sons.Count;
			
			for( int k = 0 ; k < sizeArray ; k++)
			{
				son = (Node)sons.GetByIndex(k) ;
				son.ShowSons(i , inf);
			}	
		}
		
		

		
		/// <summary>
		/// For a root "a" with one child "b", i = 0 and inf = 1, the result is "-a(NE)" and then "
		/// -b(NE)", each followed by Environment.NewLine. An inf outside 0 to 3 adds only the
		/// children's text.
		/// </summary>
		public string SonsString(int i , int inf)
		{
			string spaces = "";
			
			StringBuilder sonStr = new StringBuilder();
			
			Node son;
			
			for(int depth = i ; depth > 0 ; depth--)
				spaces = spaces + "   ";
			
			i++;
			
			switch(inf)
			{
				case 0:
				case 1:
					sonStr.Append(spaces + "-" + this.Id + "(" + this.Eval + ")" + System.Environment.NewLine );
					break;
				case 2:
					sonStr.Append(spaces + "-" + this.Id + "(" + this.Eval + "), " + this.NodeValue + System.Environment.NewLine );
					break;
				case 3:
					sonStr.Append(spaces + "-" + this.Id + "(" + this.Eval + "), " + this.NodeValue + ", " + this.NodePath + System.Environment.NewLine );
					break;
			}
			
			int sizeArray = sons.Count;
			
			for( int k = 0 ; k < sizeArray ; k++)
			{
				son = (Node)sons.GetByIndex(k) ;
				sonStr.Append(son.SonsString(i , inf));
			}
			return sonStr.ToString();	
		}
	}
}
