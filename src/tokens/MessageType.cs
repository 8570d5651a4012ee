/*
 * Three severity levels a message can carry: info, warning and error.
 */
namespace CommonUnit {

	public enum MessageType
	{
		Info,
		Warning,
		Error,
	};
}
