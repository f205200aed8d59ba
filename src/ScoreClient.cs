using System;
using Windows.Foundation.Metadata;

namespace ElviRix
{
	/// <summary>
	/// Activatable Windows Runtime class that declares no members in this file.
	/// </summary>
	[Version(589826u)]
	[Activatable(589826u)]
	internal sealed class ScoreClient : IScoreClass
	{
	}
}
