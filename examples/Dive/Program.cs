// Plays the Dive scene from commands on standard input, one a line, until its end.
using System;

var scene = new DiveScene();
Console.WriteLine(scene.Usage());
for (string line; (line = Console.ReadLine()) != null;)
    Console.WriteLine(scene.Run(line));
