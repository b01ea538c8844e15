// Stand-in for Serenity's updater, which is not part of this code: it prints what it was asked
// to update and updates nothing.
using System;

Console.WriteLine($"Updater stand-in: asked to update {args[0]} {args[1]} at {args[2]}; there is nothing to fetch.");
