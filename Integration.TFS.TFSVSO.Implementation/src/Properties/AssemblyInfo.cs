using System.Runtime.CompilerServices;

// The tests drive the internal REST classes (VsoWorkItem, VsoQueryRunnerForTraceability) directly.
[assembly: InternalsVisibleTo("torneTo.Tests")]
