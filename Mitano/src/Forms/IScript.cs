/*
 * Scripts implement Initialize to receive the App and an OutputWriter.
 */
using Mitano.Model;

namespace Mitano.Forms
{
	public interface IScript
	{
		void Initialize(App app, OutputWriter output);
	}
}
