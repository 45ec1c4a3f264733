namespace YourFileHost2 {
	/// <summary>
	/// Yes,Noのcheck
	/// </summary>
	public enum YesNo:int {
		/// <summary>
		/// No is explicitly 0, so a default YesNo is No and Yes is 1.
		/// </summary>
		No=0,
		Yes,
	}
}
