/*
 * Keeps navigation grids for a town at half-cell resolution and answers movement and
 * attack-placement queries on them. Reset rebuilds the walkability grid from buildings, vegetation
 * and blocker objects. It then calls RefreshGrids to derive the attack-slot grid and a coarse
 * town-move grid, and resets the path finder, so Reset must run before FindPath. GetAttackPosition
 * and FindTownMovementPosition reserve cells by writing into those grids, and the Free and Release
 * methods give them back. RefreshGrids clears all reservations.
 */
using System.Collections.Generic;
using System;

namespace WestModel {
	public class TownPathFinder {
		/// <summary>
		/// 1 is walkable, 0 blocked and 100 a roadblock footprint; RefreshGrids treats any value
		/// other than 1 as blocked.
		/// </summary>
		protected byte[,] pathFinderGrid; // finding character paths through buildings grid
		protected PathFinderFast pathFinder;
		/// <summary>
		/// Per half-cell count of units using it as an attack spot; 0xff marks an unusable cell.
		/// </summary>
		protected byte[,] attackGrid; // allocate units for attaking at exact building
		/// <summary>
		/// Each cell covers 2×2 town cells (4×4 half-cells): 0 is free, 1 taken, 0xff blocked.
		/// </summary>
		protected byte[,] townMoveGrid; // allocate units for town move in grid
		protected byte bestAttackValue; // to find best possible attack position
		protected int bestAttackX;
		protected int bestAttackY;
		protected TownModel town;
		protected bool leftBlocked; // to find best possible attack position
		protected bool rightBlocked;

		public TownPathFinder(TownModel town) {
			this.town = town;
			// 128 half-cells per side fit towns up to 64 cells wide and high, the same span as
			// townMoveGrid's 32 coarse cells.
			this.pathFinderGrid = new byte[0x80,0x80];
			this.attackGrid = new byte[0x80,0x80];
			this.townMoveGrid = new byte[0x20,0x20];
		}

		public void Reset() {
			for (int y = 0; y < town.GridHeight*2; ++y) {
				for (int x = 0; x < town.GridWidth*2; ++x) {
					pathFinderGrid[x,y] = 1;
				}
			}

			for (int i = 0; i < town.Buildings.Count; ++i) {
				var b = town.Buildings[i];
				// Ordinary buildings block only their inner half-cells and leave a walkable rim: a
				// 2×2 building at (3,4) blocks x 7..8 and y 9..10.
				var bx = (int)b.GridPosition.x*2 + 1;
				var by = (int)b.GridPosition.y*2 + 1;
				var sizeX = b.Data.GridSize.x*2 - 2;
				var sizeY = b.Data.GridSize.y*2 - 2;
				var value = (byte)0;
				
				if (b.HitPoints == 0 || b.IsPassable) {
					continue;
				}

				if (b.Type == BuildingType.Roadblock) {
					bx = (int)b.GridPosition.x*2;
					by = (int)b.GridPosition.y*2;
					sizeX = b.Data.GridSize.x*2;
					sizeY = b.Data.GridSize.y*2;
					value = 100; // ignore point finding algorithm
				}
				
				for (int y = by; y < by + sizeY; ++y) {
					for (int x = bx; x < bx + sizeX; ++x) {
						pathFinderGrid[x,y] = value;
					}
				}
			}
			
			// Vegetation and then blocker objects block their whole footprint, overwriting any
			// building value there.
			for (int i = 0; i < town.Vegetations.Count; ++i) {
				var v = town.Vegetations[i];
				var vx = (int)v.GridPosition.x*2;
				var vy = (int)v.GridPosition.y*2;
				var sizeX = v.GridSize.x*2;
				var sizeY = v.GridSize.y*2;

				for (int y = vy; y < vy + sizeY; ++y) {
					for (int x = vx; x < vx + sizeX; ++x) {
						pathFinderGrid[x,y] = 0;
					}
				}
			}
			
			if (town.BlockerObjects != null) {
				for (int i = 0; i < town.BlockerObjects.Count; ++i) {
					var o = town.BlockerObjects[i];
					var ox = (int)o.Position.x*2;
					var oy = (int)o.Position.y*2;
					var sizeX = o.Size.x*2;
					var sizeY = o.Size.y*2;

					for (int y = oy; y < oy + sizeY; ++y) {
						for (int x = ox; x < ox + sizeX; ++x) {
							pathFinderGrid[x,y] = 0;
						}
					}
				}
			}

			RefreshGrids();
			if (pathFinder == null) {
				// The path finder is built once around this array and only reset afterwards.
				pathFinder = new PathFinderFast(pathFinderGrid);
			}
			pathFinder.Reset();
		}

		public void RefreshGrids() {
			for (int y = 0; y < town.GridHeight/2; ++y) {
				for (int x = 0; x < town.GridWidth/2; ++x) {
					townMoveGrid[x,y] = 0;
				}
			}

			for (int y = 0; y < town.GridHeight*2; ++y) {
				for (int x = 0; x < town.GridWidth*2; ++x) {
					attackGrid[x,y] = 0;

					// A blocked half-cell also blocks the coarse cell holding it, since x/4 and
					// y/4 map four half-cells to one coarse cell.
					if (pathFinderGrid[x,y] != 1) {
						attackGrid[x,y] = 0xff;
						townMoveGrid[x/4,y/4] = 0xff;
					}
				}
			}

			var boundsBox = town.unlockedTownAreaBounds;
			if (boundsBox != null) {
				// Bounds in town cells become coarse cells: MinX 3 and MaxX 20 give 2 and 9, so
				// columns 0..1 and 9..31 are blocked, and rows outside minY..maxY are blocked
				// whole.
				var minX = (boundsBox.MinX+1) / 2;
				var maxX = (boundsBox.MaxX-1) / 2;
				var minY = (boundsBox.MinY+1) / 2;
				var maxY = (boundsBox.MaxY-1) / 2;
				for (int y = 0; y < 0x20; ++y) {
					if (y < minY || y > maxY) {
						for (int x = 0; x < 0x20; ++x) {
							townMoveGrid[x,y] = 0xff;
						}
					} else {
						for (int x = 0; x < minX; ++x) {
							townMoveGrid[x,y] = 0xff;
						}
						for (int x = maxX; x < 0x20; ++x) {
							townMoveGrid[x,y] = 0xff;
						}
					}
				}
			}
		}

		public List<GridPosition> FindPath(GridPosition position, GridPosition target) {
			var result = new List<GridPosition>();
			// The target comes first whatever path is found; with no path the list holds only the
			// target.
			result.Add(new GridPosition(target));

			var start = new Point((int)(position.x*2), (int)(position.y*2));
			var end = new Point((int)(target.x*2), (int)(target.y*2));
			var path = pathFinder.FindPath(start, end);
		
			// Keeps the target's offset inside its half-cell: target x 3.3 is 6.6 half-cells, so
			// fx is 0.3 and path point 6 maps back to 3.3.
			var fx = (target.x*2 - (int)(target.x*2))*0.5f;
			var fy = (target.y*2 - (int)(target.y*2))*0.5f;

			if (path != null) {
				// skipping first & last path points as it overlap building
				for (int i = 1; i < path.Count-2; ++i) {
					result.Add(new GridPosition(path[i].X*0.5f+fx, path[i].Y*0.5f+fy));
				}
			}

			return result;
		}

		public List<GridPosition> FindPathToBuilding(GridPosition position, BuildingModel target) {
			var result = new List<GridPosition>();
			result.Add(new GridPosition(target.CenterPosition));
			
			var start = new Point((int)(position.x*2), (int)(position.y*2));
			// The end lies in the building's blocked inner area next to its rim, on the side
			// nearest the start.
			var end = FindClosestBuildingPoint(start, target);
			var path = pathFinder.FindPath(start, end);
			
			if (path != null) {
				// skipping first & last path points as it overlap building
				for (int i = 1; i < path.Count-2; ++i) {
					result.Add(new GridPosition(path[i].X*0.5f, path[i].Y*0.5f));
				}
			}

			return result;
		}

		public GridPosition GetAttackPosition(GridPosition position, TownObjectModel target, float distance) {
			// calculate position around target object to attack from
			var center = target.GridPosition;
			// Rings are searched from attack range plus half the larger side inward to that
			// half-size, one half-cell per step: radius 1.5 and distance 2 try 7, 6, 5, 4 and 3.
			var radius = Math.Max(target.GridSize.x, target.GridSize.y)*0.5f;
			distance += radius; // add attacker attack distance

			if (target is BuildingModel) {
				center = (target as BuildingModel).CenterPosition;
			}

			// find nearest empty cell in attack grid
			bestAttackValue = 0xff;
			// If no ring has a free cell, the fallback is the least-used cell seen, or the target
			// centre when none was seen.
			bestAttackX = (int)(center.x*2);
			bestAttackY = (int)(center.y*2);

			var position2 = new FixedVec2((FixedPoint)position.x, (FixedPoint)position.y)*(FixedPoint)2;
			var center2 = new FixedVec2((FixedPoint)center.x, (FixedPoint)center.y)*(FixedPoint)2;
			for (FixedPoint dist = (FixedPoint)(distance*2), rad = (FixedPoint)(radius*2); dist >= rad; dist -= (FixedPoint)1)
			{
				var gp = FindFreePosition(position2, center2, dist, FixedPoint.PI); // 180 degree sector, both sides
				if (gp != null) {
					return gp;
				}
			}

			// max attack positions are reached, so use best attack position (with least number of units attacking)
			if (attackGrid[bestAttackX, bestAttackY] < 0xff) {
				attackGrid[bestAttackX, bestAttackY] += 1; // mark it's used
			}
			var result = new GridPosition(bestAttackX*0.5f, bestAttackY*0.5f);
			return result;
		}
		
		public void FreeAttackPosition(GridPosition position) {
			var posX = (int)(position.x*2);
			var posY = (int)(position.y*2);
			var value = attackGrid[posX, posY];
			// Only counts from 1 to 254 go down, so blocked and unused cells stay as they are.
			if (value > 0 && value < 0xff) {
				attackGrid[posX, posY] -= 1;
			}
		}

		public GridPosition FindTownMovementPosition(GridPosition position) {
			// The cast binds before the division, so x 5.8 becomes 5 and then coarse column 2.
			var originX = (int)position.x/2;
			var originY = (int)position.y/2;
			var gridWidth = townMoveGrid.GetUpperBound(0);
			var gridHeight = townMoveGrid.GetUpperBound(1);

			if (townMoveGrid[originX, originY] == 0) {
				townMoveGrid[originX, originY] = 1;
				return position;
			} else {
				// Only nine spiral positions are tried, and a hit returns the coarse cell scaled
				// to town cells, not the caller's position.
				var spiral = new SquareSpiralIterator(originX, originY);
				for (int i = 0, count=9; i < count; ++i) {
					spiral.MoveNext();
					var posX = spiral.GetX();
					var posY = spiral.GetY();

					if (posX >= 0 && posY >= 0 && posX <= gridWidth && posY <= gridHeight) {
						if (townMoveGrid[posX, posY] == 0) {
							townMoveGrid[posX, posY] = 1;
							return new GridPosition(posX*2, posY*2);
						}
					}
				}

				return null; // can't find position around originX,originY
			}
		}
		
		public bool ReleaseTownMovementPosition(GridPosition position) {
			var clampedX = (int)position.x;
			var clampedY = (int)position.y;
			// Clears the coarse cell whatever its value, including 0xff, and reports false.
			townMoveGrid[clampedX/2, clampedY/2] = 0;
			return false;
		}

		// ----- private bits ------
		protected GridPosition FindFreePosition(FixedVec2 currPos, FixedVec2 centerPos, FixedPoint distance, FixedPoint sectorAngle) {
			// creates a ray from position to center with specific distance..
			var attackPos = currPos - centerPos;
			FixedPoint length = attackPos.Magnitude;
			if (length > (FixedPoint)0) {
				// With the attacker on the centre the ray stays zero and every rotation lands on
				// the centre cell.
				attackPos *= distance/length; // normalize
			}

			// .. and rotates it by given sector angle to find free position
			var pos = GetFreePosition(centerPos, attackPos, (FixedPoint)0);
			if (pos != null) {
				return pos;
			}

			leftBlocked = false;
			rightBlocked = false;

			// Each step moves about one half-cell along the arc, and the last reaches half the
			// sector per side: distance 4 and PI give 6 steps of 15 degrees, up to 90 degrees.
			var steps = Math.Max((int)(sectorAngle*distance/(FixedPoint)2), 1);
			var deltaAngle = (sectorAngle/(FixedPoint)steps)/(FixedPoint)2;
			// Sides alternate, left first, and a side stops at a blocked cell; off-grid cells
			// don't stop it.
			for (int i = 1; i <= steps; ++i) {
				var angle = (FixedPoint)i*deltaAngle;
				if (!leftBlocked) {
					pos = GetFreePosition(centerPos, attackPos, angle);
					if (pos != null) {
						return pos;
					}
				}
				
				if (!rightBlocked) {
					pos = GetFreePosition(centerPos, attackPos, -angle);
					if (pos != null) {
						return pos;
					}
				}
			}

			return null;
		}
		
		protected GridPosition GetFreePosition(FixedVec2 centerPos, FixedVec2 attackPos, FixedPoint angle) {
			var cosa = FixedPoint.Cos(angle);
			var sina = FixedPoint.Sin(angle);
			var rotx = cosa*attackPos.X - sina*attackPos.Y;
			var roty = cosa*attackPos.Y + sina*attackPos.X;
			var posx = (int)(centerPos.X + rotx);
			var posy = (int)(centerPos.Y + roty);
			  
			if (posx < 0 || posx >= town.GridWidth*2 || posy < 0 || posy >= town.GridHeight*2) {
				return null;
			}

			var value = attackGrid[posx,posy];
			if (value == 0) {
				attackGrid[posx,posy] += 1; // mark it's used
				return new GridPosition(posx*0.5f,posy*0.5f);
			} else if (value == 0xff) {
				// blocked cell, stop iterating this side
				if (angle < (FixedPoint)0) {
					rightBlocked = true;
				} else {
					leftBlocked = true;
				}
			} else if (value < bestAttackValue) {
				bestAttackValue = value;
				bestAttackX = posx;
				bestAttackY = posy;
			}
			return null;
		}
		protected Point FindClosestBuildingPoint(Point position, BuildingModel building) {
			var result = new Point();
			// Uses Reset's inner rectangle, so the chosen point is a blocked cell beside the
			// walkable rim.
			var bx = (int)building.GridPosition.x*2 + 1;
			var by = (int)building.GridPosition.y*2 + 1;
			var sizeX = building.Data.GridSize.x*2 - 2;
			var sizeY = building.Data.GridSize.y*2 - 2;

			var closest = Int32.MaxValue;
			var next = new Point();

			// Edges are scanned left, right, top, bottom, and the strict comparison keeps the
			// first point on ties. For a one-cell building the inner size is zero, so no loop runs
			// and the default Point is returned.
			for (int y = by; y < by + sizeY; ++y) {
				next.X = bx;
				next.Y = y;
				var distance = DistanceSquared(position, next);
				if (distance < closest) {
					closest = distance;
					result = next;
				}
			}
			
			for (int y = by; y < by + sizeY; ++y) {
				next.X = bx + sizeX - 1;
				next.Y = y;
				var distance = DistanceSquared(position, next);
				if (distance < closest) {
					closest = distance;
					result = next;
				}
			}

			for (int x = bx; x < bx + sizeX; ++x) {
				next.X = x;
				next.Y = by;
				var distance = DistanceSquared(position, next);
				if (distance < closest) {
					closest = distance;
					result = next;
				}
			}

			for (int x = bx; x < bx + sizeX; ++x) {
				next.X = x;
				next.Y = by + sizeY - 1;
				var distance = DistanceSquared(position, next);
				if (distance < closest) {
					closest = distance;
					result = next;
				}
			}

			return result;
		}
		
		protected int DistanceSquared(Point p1, Point p2) {
			var dx = p1.X-p2.X;
			var dy = p1.Y-p2.Y;
			// The squared distance is enough for comparing and needs no square root.
			return dx*dx + dy*dy;
		}

	}
}
