// Starts the app's Android head on the stand-in phone and takes the user's commands from standard input.
using System;
using Valnotec.Executables.Clients.MobileUserApp.Droid;

Console.WriteLine("Commands: " + StandIn.Phone.Commands);
new StandIn.Phone(typeof(MainActivity).Assembly).Run(Console.In, Console.Out);
