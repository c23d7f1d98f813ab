// Stands in for the sign-in plug-in's error type, which its failure events carry.
namespace Prime31
{
	public class P31Error
	{
		public string message;

		public override string ToString()
		{
			return message;
		}
	}
}
