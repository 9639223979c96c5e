using System.Runtime.CompilerServices;

// The tests create this program's services and screens behind its licence check.
[assembly: InternalsVisibleTo("Tests")]
