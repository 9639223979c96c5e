/*
 * Configuration for the board manager service; it adds no settings.
 */
using System.Runtime.CompilerServices;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services.BoardManager
{
	public class BoardManagerServiceConfig : ConfigDataBase
	{
	}
}
