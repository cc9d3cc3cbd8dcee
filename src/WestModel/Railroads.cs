/*
 * Stores railroad cells as a tree with parent links and answers position queries on it. Railroad
 * finds a cell by a depth-first search from Root on floored coordinates. The distance and connect
 * checks start from that lookup and walk Parent links upward.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System;

namespace WestModel {
	public class RailroadTreeNode {
		private readonly RailroadNode _value;
		private readonly List<RailroadTreeNode> _children = new List<RailroadTreeNode>();

		public RailroadTreeNode(RailroadNode value) {
			_value = value;
		}

		public RailroadTreeNode this[int i] {
			get { return _children[i]; }
		}

		public RailroadTreeNode Parent { get; private set; }
		public RailroadNode Value { get { return _value; } }
		public ReadOnlyCollection<RailroadTreeNode> Children { get { return _children.AsReadOnly(); } }

		public RailroadTreeNode AddChild(RailroadNode value) {
			// Parent has a private setter, so only nodes made here have a parent.
			var node = new RailroadTreeNode(value) { Parent = this };
			_children.Add(node);
			return node;
		}

		public bool RemoveChild(RailroadTreeNode node) {
			return _children.Remove(node);
		}

		public void Traverse(Action<RailroadNode> action) {
			action(Value);
			foreach (var child in _children)
				child.Traverse(action);
		}

		public IEnumerable<RailroadNode> Flatten() {
			// Union drops values equal to one already listed, so a value reached twice appears
			// once.
			return new[] { Value }.Union(_children.SelectMany(x => x.Flatten()));
		}
	}

	public class Railroad {
		public Railroad(RailroadTreeNode root) {
			Root = root;
		}
		
		public RailroadTreeNode Root { get; protected set; }

		public RailroadTreeNode FindByCoordinates(int x, int y) {
			return HandleChildren(Root, x, y);
		}

		public int GetDistanceFromRoot(int x, int y) {
			int distance = 0;
			// Counts parent links up to Root: a cell two levels deep gives 2, and Root or a
			// missing cell gives 0.
			for (var node=FindByCoordinates(x,y); node!=null; node=node.Parent) {
				if (node.Parent != null) {
					distance++;
				}
			}
			return distance;
		}

		// a railroad cell can be connected when its parent cell is opened and the cell itself is not
		public bool CanConnectRailroad(int x, int y) {
			var node = FindByCoordinates(x, y);
			return node != null && node.Parent != null && node.Parent.Value.Opened && !node.Value.Opened;
		}
		
		private RailroadTreeNode HandleChildren(RailroadTreeNode node, int x, int y) {
			RailroadTreeNode result = null;
			// The first pre-order match wins; a node at (3.7, 2.2) matches x 3, y 2.
			if ((int)Math.Floor(node.Value.X) == x && (int)Math.Floor(node.Value.Y) == y) {
				result = node;
			} else {
				var children = node.Children;
				for (int i = 0, count=(children==null?0:children.Count); i < count && result == null; ++i) {
						result = HandleChildren(children[i], x, y);
				}
			}
			
			return result;
		}
	}
}
