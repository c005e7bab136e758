using System.Collections;

namespace RalteNex {
	/// <summary>
	/// A phase of the battle that the scene runs; the scene hands itself over before it runs one.
	/// </summary>
	public abstract class BattleStateBase {
		protected internal BattleScene scene;

		public virtual void NewCreature() {
		}

		public abstract IEnumerator Logic();
	}
}
