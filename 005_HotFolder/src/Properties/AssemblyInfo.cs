using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("HotFolder.Tests")]
