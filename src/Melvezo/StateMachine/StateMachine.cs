namespace Melvezo.StateMachine
{
	/// <summary>
	/// 기본 State 머신을 정의합니다.
	/// </summary>
	public interface IBasicSMInput
	{
		/// <summary>
		/// Same member names as the V1 IBasicSMInput, but a distinct type in another namespace.
		/// </summary>
		void Entered();
		void Update();
		void Leaving();
	}

	/// <summary>
	/// Sample 입니다.
	/// </summary>
	public interface ISampleInput
	{
		void Walk();
		void Stop();
		void Hit();
	}
}
