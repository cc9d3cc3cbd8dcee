/*
 * Drives a character through a three-state machine of Idle, Move and Attack. The SetIdleTarget,
 * SetMoveTarget and SetAttackTarget methods pick a goal, MoveTo builds a path, UpdateMove walks it
 * each tick, and a ControllerLogic chosen in Start decides what each state does. A command
 * lifetime can hold the current command so that unforced attack targets are ignored until it runs
 * out. Start reads Character.Type, so SetCharacter must come first. While a target is held, its
 * Changed event is subscribed so that a target losing all hit points is dropped.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WestModel
{
    // Controls what a character does, with commanded behavior and automatic behavior delegated to a ControllerLogic
    public class CharacterControllerModel : DrillModelObject
	{
		// attributes \\
		
		[JsonIgnore] public TargetType PreferredTarget
		{
			get; protected set;
		}
		
		[JsonIgnore] public CurrencyType PreferredCurrency
		{
			get; protected set;
		}
		
		[JsonIgnore] public long Delay
		{
			get; protected set;
		}

		[JsonIgnore] public float RangeBoost
		{
			get; protected set;
		}

		[JsonIgnore] public bool Deployed
		{
			get; protected set;
		}
		
		[JsonIgnore] public List<GridPosition> Waypoints
		{
			get; protected set;
		}

		[JsonIgnore] public CharacterState State
		{
			get; protected set;
		}
		
		[JsonIgnore] public WaypointMode WaypointMode
		{
			get; protected set;
		}

		[JsonIgnore] public GridPosition IdleTarget
		{
			get; protected set;
		}
		
		[JsonIgnore] public GridPosition MoveTarget
		{
			get; protected set;
		}
		
		[JsonIgnore] public TownObjectModel AttackTarget
		{
			get; protected set;
		}

		public GridPosition TargetPosition
		{
			get; set;
		}
		
		[JsonIgnore] public CharacterModel Character
		{
			get; protected set;
		}

		[JsonIgnore] public List<GridPosition> Path
		{
			get; protected set;
		}
		
		[JsonIgnore] public int PathIndex
		{
			get{ return pathIndex; }
		}

		/// <summary>
		/// Index into Path of the next point to reach. The path is walked from its last entry down
		/// to index 0, and -1 means no path is being followed.
		/// </summary>
		protected int pathIndex;
		/// <summary>
		/// Starts at -1 so that the first MoveToWaypoint lands on index 0 in Loop mode.
		/// </summary>
		protected int waypointIndex;

		[JsonIgnore] public int HealingQueuePosition
		{
			get; protected set;
		}
		
		// Moving while a path is being followed
		[JsonIgnore] public bool Moving
		{
			get{ return pathIndex != -1; }
		}
		
		[JsonIgnore] public long CommandLifeTime
		{
			get; protected set;
		}
		
		[JsonIgnore] public float HealingQueueCompletePosition
		{
			get;
			set;
		}
		
		[JsonIgnore] public ControllerLogic Logic
		{
			get;
			set;
		}
		
		public override void Initialize()
		{
			base.Initialize();
			TargetPosition = new GridPosition();
		}

		public override bool IsValid()
		{
			return Character != null;
		}

		/// <summary>
		/// Path and state are reset before base.Start. Any character type not listed in the switch
		/// gets a TroopControllerLogic.
		/// </summary>
		public override void Start()
		{
			Path = new List<GridPosition>();
			pathIndex = -1;
			waypointIndex = -1;
			SetState( CharacterState.Idle );
			base.Start();
			switch( Character.Type )
			{
			case CharacterType.Sheriff:
			case CharacterType.Deputy:
			case CharacterType.OutlawGuard:
			case CharacterType.DynamiteLady:
			case CharacterType.PinkertonAgent:
				Logic = new GuardControllerLogic( this );
				break;
			case CharacterType.Girl:
				Logic = new GirlControllerLogic( this );
				break;
			case CharacterType.Prospector:
				Logic = new ProspectorControllerLogic( this );
				break;
			case CharacterType.BarrelRoller:
				Logic = new BarrelRollerControllerLogic( this );
				break;
			case CharacterType.Barrel:
				Logic = new BarrelControllerLogic( this );
				break;
			case CharacterType.Shaman:
				Logic = new ShamanControllerLogic( this );
				break;
			case CharacterType.Bigfoot:
				Logic = new BigfootControllerLogic( this );
				break;
			default:
				Logic = new TroopControllerLogic( this );
				break;
			}
		}

		public override void Tick( long deltaTime )
		{
			// the server only ticks the controller during visits
			if( ! Manager.IsVisitManager && Manager.Mode == BaseModel.ModelManagerMode.Server ) return;
			
			// if delayed, count the delay down first
			if( Delay > 0 )
			{
				// While delayed, the whole tick goes to the countdown, so neither the state logic
				// nor CommandLifeTime advance. A 500 ms delay with 16 ms ticks lasts 32 ticks, and
				// time past zero is not carried over.
				Delay -= deltaTime;
				return;
			}

			if( State == CharacterState.Idle )
			{
				Logic.TickIdle( deltaTime );
			}
			else if( State == CharacterState.Move )
			{
				// The position is advanced before the logic sees the Move tick, so TickMove works
				// from the new position.
				UpdateMove( deltaTime );
				Logic.TickMove( deltaTime );
			}
			else if( State == CharacterState.Attack )
			{
				Logic.TickAttack( deltaTime );
			}

			if( CommandLifeTime > 0 )
			{
				CommandLifeTime = Math.Max( 0, CommandLifeTime - deltaTime );
				// On expiry, a character with no target goes idle. A held target is dropped only
				// if the character was still moving toward it, so an attack already under way
				// continues.
				if( CommandLifeTime == 0 )
				{
					if( AttackTarget == null )
					{
						SetState( CharacterState.Idle );
					}
					else if( State == CharacterState.Move )
					{
						SetState( CharacterState.Idle );
						ClearAttackTarget();
					}
				}
			}
		}

		public void SetCharacter( CharacterModel character )
		{
			Character = character;
		}

		/// <summary>
		/// Clears the attack and move goals, then heads for a random point inside the idle tile.
		/// </summary>
		public void SetIdleTarget( GridPosition idleTarget )
		{
			ClearAttackTarget();
			MoveTarget = null;
			IdleTarget = new GridPosition( idleTarget );
			MoveInside( IdleTarget );
		}

		// A move target is a location on the map that a troop is told to move to, the command holds for the given lifetime
		public void SetMoveTarget( GridPosition moveTarget, long lifetime = 0, long delay = 0 )
		{
			ClearAttackTarget();
			IdleTarget = null;
			MoveTarget = new GridPosition( moveTarget );
			Delay = delay;
			MoveInside( MoveTarget );
			// The lifetime is assigned last because a roadblock found by MoveTo calls
			// SetAttackTarget, which would overwrite CommandLifeTime.
			CommandLifeTime = lifetime;
		}

		public void SetAttackTarget( TownObjectModel attackTarget, bool force = false, long lifetime = 0, long delay = 0 )
		{
			// Unless forced, a new target is ignored while a command lifetime is still running, so
			// a timed command keeps priority.
			if( ! force && CommandLifeTime > 0 ) return;
			IdleTarget = null;
			MoveTarget = null;
			// The previous target is unsubscribed before the new one is hooked, so at most one
			// target's Changed event calls OnAttackTargetChange.
			ClearAttackTarget();
			AttackTarget = attackTarget;
			AttackTarget.Changed += OnAttackTargetChange;
			AttackTarget.NotifyTargeted();
			Delay = delay;
			NotifyChange( "AquiredTarget" );
			Logic.OnAttackTarget( force );
			CommandLifeTime = lifetime;
		}

		public void ClearAttackTarget()
		{
			if( AttackTarget != null )
			{
				// Only the Attack state falls back to Idle here; a Move state is left as it is.
				if( State == CharacterState.Attack ) SetState( CharacterState.Idle );
				AttackTarget.Changed -= OnAttackTargetChange;
				AttackTarget = null;
				Logic.ClearAttackPosition();
			}
		}

		public void SetWaypoints(WaypointMode mode, List<GridPosition> waypoints)
		{
			WaypointMode = mode;
			Waypoints = waypoints;
		}

		public void SetPreferredTarget( TargetType preferredTarget )
		{
			PreferredTarget = preferredTarget;
		}

		public void SetPreferredCurrency( CurrencyType preferredCurrency )
		{
			PreferredCurrency = preferredCurrency;
		}
		
		public void SetDelay( int delay )
		{
			Delay = delay;
		}
		
		public void SetRangeBoost( float rangeBoost )
		{
			RangeBoost = rangeBoost;
		}

		public void SetDeployed( bool deployed )
		{
			Deployed = deployed;
		}

		// a negative position leaves the healing queue, otherwise the character moves to its queue position
		public void SetHealingQueuePosition( int position )
		{
			HealingQueuePosition = position;
			NotifyChange( "PartyQueuePosition" );
			if( position < 0 )
			{
				IdleTarget = null;
				GridPosition gridPosition = null;
				// If the character stands on a tile that holds a grid object, it is briefly placed
				// at the queue position for the negative index so that MoveToRandomTarget runs
				// from there, then put back.
				if( Character.Town.GetGridObject( (int) Character.GridPosition.x, (int) Character.GridPosition.y ) != null )
				{
					gridPosition = Character.GridPosition;
					Character.GridPosition = Character.Town.GetQueuePosition( position );
				}
				Logic.MoveToRandomTarget();
				if( gridPosition != null )
				{
					Character.GridPosition = gridPosition;
				}
			}
			else 
			{
				SetIdleTarget( Character.Town.GetQueuePosition( position ) );
			}
		}

		public void SetState( CharacterState state )
		{
			State = state;
			NotifyChange( "state" );
		}

		public float GetRandom()
		{
			// Scales the random integer by 1/128 into a fraction of a tile, so a draw of 64 gives
			// 0.5.
			return Character.Random.Next( 128 ) / 128f;
		}
		
		// Moves to a random point inside the given tile
		public void MoveInside( GridPosition gridPosition )
		{
			GridPosition desired = new GridPosition();
			// Floors the position and then adds the fraction: x = 3.7 with a random 0.25 gives
			// 3.25, which is still in tile 3.
			desired.x = (float) Math.Floor( gridPosition.x ) + GetRandom();
			desired.y = (float) Math.Floor( gridPosition.y ) + GetRandom();
			MoveTo( desired, false );
		}

		// Moves along a found path, or straight to the position if directly is true; a roadblock on the way is attacked instead
		public void MoveTo( GridPosition gridPosition, bool directly = false )
		{
			TargetPosition = new GridPosition( gridPosition );
			if( directly )
			{
				Path = new List<GridPosition>();
				Path.Add( TargetPosition );
			}
			else
			{
				Path = Character.Town.FindPath( Character.GridPosition, TargetPosition ); // PathFind
			}
			// Scans every path point for a standing roadblock. The first one found from the far
			// end becomes the attack target, and the method returns before the switch to Move.
			pathIndex = Path.Count - 1;
			for( int i = pathIndex; i >= 0; i-- )
			{
				GridPosition gridPos = Path[ i ];
				TownObjectModel obj = Character.Town.GetGridObject( (int) gridPos.x, (int) gridPos.y );
				if( obj is BuildingModel )
				{
					BuildingModel building = obj as BuildingModel;
					// A roadblock with zero hit points does not block. Skipping the current
					// AttackTarget keeps the same roadblock from being targeted again.
					if( building.Type == BuildingType.Roadblock && building.HitPoints > 0 && AttackTarget != building )
					{
						Debug.Log("Targeting blocking Roadblock");
						SetAttackTarget( building, false);
						return;
					}
				}
			}
			// When a delay is pending, the state is not switched here; Tick only counts Delay down
			// and then runs the current state's logic.
			if( Delay <= 0 )
			{
				SetState( CharacterState.Move );
			}
		}

		// Moves to the next waypoint, looping or restarting from the first one as set by the WaypointMode
		public void MoveToWaypoint()
		{
			if( WaypointMode == WaypointMode.Loop )
			{
				// Loop mode: with 3 waypoints the targets run 0, 1, 2, 0 and so on.
				waypointIndex = ( waypointIndex + 1 ) % Waypoints.Count;
			}
			else if( WaypointMode == WaypointMode.Restart )
			{
				// Restart mode: when the index wraps to 0, the character is placed on waypoint 0
				// and heads for waypoint 1. With 3 waypoints the targets run 1, 2, then a jump
				// back to 0 and on to 1 again. With a single waypoint it is placed there and
				// targets it.
				waypointIndex++;
				if( waypointIndex >= Waypoints.Count ) waypointIndex = 0;
				if( waypointIndex == 0 )
				{
					Character.SetGridPosition( Waypoints[ 0 ] );
					NotifyChange( "position" );
					if( Waypoints.Count > 1 ) waypointIndex = 1;
				}
			}
			GridPosition waypoint = new GridPosition( Waypoints[ waypointIndex ] );
			// Adds up to one tile of jitter, like MoveInside, but does not floor the position
			// first.
			waypoint.x += GetRandom();
			waypoint.y += GetRandom();
			MoveTo( waypoint, false );
		}

		// Advances the character along its path
		protected void UpdateMove( long deltaTime )
		{
			if( pathIndex >= 0 )
			{
				// This is the distance for the tick. deltaTime is in milliseconds, hence the
				// division by 1000, and SlowEffect is a percentage. MoveSpeed 2 with SlowEffect 25
				// over 500 ms gives 2*75/100*500/1000 = 0.75.
				FixedPoint moveAmount = (FixedPoint) Character.Data.MoveSpeed * (FixedPoint) ( 100 - Character.SlowEffect ) / (FixedPoint) 100 * (FixedPoint) deltaTime / (FixedPoint) 1000;
				
				while( pathIndex >= 0 )
				{
					GridPosition target = Path[ pathIndex ];

					FixedPoint dx = (FixedPoint) target.x - (FixedPoint) Character.GridPosition.x;
					FixedPoint dy = (FixedPoint) target.y - (FixedPoint) Character.GridPosition.y;
					FixedPoint length    = FixedPoint.Sqrt( dx * dx + dy * dy );         // pythagoras
					
					// Whole segments are consumed while the budget lasts, so one tick can pass
					// several path points. With a budget of 0.75 and segments of 0.5 and 1.0, the
					// first point is reached and the character moves a quarter of the way along
					// the next segment.
					if( length <= moveAmount )
					{
						Character.SetGridPosition( target );
						moveAmount -= length;
						pathIndex--;
					}
					else
					{
						GridPosition gp = new GridPosition( Character.GridPosition );
						FixedPoint ratio = moveAmount / length;
						gp.x = (float)( (FixedPoint) gp.x + dx * ratio );
						gp.y = (float)( (FixedPoint) gp.y + dy * ratio );
						Character.SetGridPosition( gp );
						break;
					}
				}
			}
			if( pathIndex < 0 )
			{
				// Arriving sets the lifetime to zero, so Tick skips its expiry handling and
				// unforced targets are accepted again.
				CommandLifeTime = 0;
			}
		}
		
		// Drops a destroyed attack target
		protected void OnAttackTargetChange( BaseModel.ModelObject m, string changed, object args )
		{
			TownObjectModel town = m as TownObjectModel;
			// if the attack target loses all hitpoints, stop attacking it
			if( changed == "hitpoints" && town.HitPoints == 0 && Character.Type != CharacterType.Barrel )
			{
				if( town is BuildingModel )
				{
					CommandLifeTime = 0;
				}
				ClearAttackTarget();
				SetState( CharacterState.Idle );
				Tick( 0 );
			}
		}
	}
}
