/*
 * Extends ICommand with an awaitable execute method that takes the command parameter.
 */
using System.Threading.Tasks;

namespace CyneTro.Helper
{
	internal interface IAsyncCommand : System.Windows.Input.ICommand
	{
		Task ExecuteAsync(object parameter);
	}
}
