using System.Runtime.CompilerServices;

// The tests drive the reviewer's services and screens directly.
[assembly: InternalsVisibleTo("Tests")]
