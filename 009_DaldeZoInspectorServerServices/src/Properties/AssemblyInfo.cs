using System.Runtime.CompilerServices;

// The tests create the program's window and services directly.
[assembly: InternalsVisibleTo("Tests")]
