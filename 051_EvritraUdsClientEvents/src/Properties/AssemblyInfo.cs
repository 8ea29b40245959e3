using System.Runtime.CompilerServices;

// The builder's UsingHttp/UsingValidator hooks and the filter rules are internal and meant for tests.
[assembly: InternalsVisibleTo("Tests")]
