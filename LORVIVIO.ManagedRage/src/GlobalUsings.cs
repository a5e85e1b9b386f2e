// The native rage functions that the wrapper classes call unqualified, as in the C++/CLI source.
global using static rage.Globals;
