/*
 * Empty marker classes that name message kinds for MessageBus; they carry no data.
 */
namespace SelmeTia.Util
{
	public abstract class MessageType
	{}

	public class AccountChanged : MessageType
	{
	}

	public class UserProductChangedMedicine : MessageType
	{
	}
	public class PharmacyChanged : MessageType
	{
	}
}
