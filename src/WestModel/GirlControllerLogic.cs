/*
 * Wanders: each time a move ends it idles for 3000 deltaTime units, then picks a random spot; the
 * countdown starts at zero, so the first idle tick moves at once.
 */
namespace WestModel
{
	public class GirlControllerLogic : ControllerLogic
	{
		protected long idleTime;
		
		public GirlControllerLogic(CharacterControllerModel controller) : base(controller)
		{}

		public override void TickIdle(long deltaTime)
		{
			idleTime -= deltaTime;
			
			if (idleTime <= 0)
			{
				MoveToRandomTarget();
			}
		}

		public override void TickMove(long deltaTime)
		{
			if (!controller.Moving)
			{
				idleTime = 3000;
				controller.SetState(CharacterState.Idle);
			}
		}
	}
}
