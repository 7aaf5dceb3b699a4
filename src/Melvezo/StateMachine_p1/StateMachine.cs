namespace Melvezo.StateMachine_p1
{
	/// <summary>
	/// 기본 State 머신을 정의합니다. (version 1)
	/// </summary>
	public interface IBasicSMInput
	{
		/// <summary>
		/// Identical members to Melvezo.StateMachine.IBasicSMInput, yet the two types are not
		/// interchangeable.
		/// </summary>
		void Entered();
		void Update();
		void Leaving();
	}

	/// <summary>
	/// Sample 입니다. (version 1)
	/// </summary>
	public interface ISampleInput
	{
		void Walk();
		void Stop();
		void Hit();
	}
}
