using System.Runtime.CompilerServices;

// The tests drive the tool's screens and tasks through its own (internal) classes.
[assembly: InternalsVisibleTo("Tests")]
