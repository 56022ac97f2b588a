// The start: does the host's part and no more. Loads the plugins as BepInEx does (the current
// directory is the game folder), spawns two fighters facing each other, fires each weapon named on
// the command line (every snake weapon when none is) and prints what happened.
//   dotnet run --project example -- [weapon names] [--online] [--framework]
using System;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using WeaponFramework;

var online = args.Contains("--online");
var framework = args.Contains("--framework");
var wanted = args.Where(a => !a.StartsWith("--")).ToArray();
if (wanted.Length == 0) wanted = new[] { "Snake Gun", "Snake Minigun", "Snake Shotgun", "Snake Launcher", "Flying Snake", "Snake Grenade" };

var plugins = new[] { typeof(PoisonGuns.Plugin).Assembly };
Chainloader.Start(framework ? plugins.Append(typeof(WeaponRegistry).Assembly).ToArray() : plugins);
MatchmakingHandler.IsNetworkMatch = online;
Engine.Step(0.02f);

if (framework)
    foreach (var id in new[] { "vanilla.snakegun", "vanilla.snakelauncher", "vanilla.flyingsnake", "vanilla.rpg" })
        Console.WriteLine($"Weapon Framework: {id} is \"{WeaponRegistry.Get(id).Name}\" with {WeaponRegistry.Get(id).DefaultTickets} tickets");

var shooter = GameManager.Instance.SpawnPlayer(Vector3.zero, Quaternion.identity);
var target = GameManager.Instance.SpawnPlayer(new Vector3(0f, 0f, 5f), Quaternion.Euler(0f, 180f, 0f));
Engine.Step(0.02f);

foreach (var name in wanted)
{
    var weapon = shooter.GetComponentsInChildren<Weapon>(true).FirstOrDefault(w => w.name.EndsWith(" " + name, StringComparison.OrdinalIgnoreCase));
    if (weapon == null)
    {
        Console.WriteLine("No weapon named " + name + ".");
        continue;
    }
    shooter.GetComponent<HealthHandler>().Respawn();
    target.GetComponent<HealthHandler>().Respawn();
    var shot = weapon.ActuallyShoot();
    Console.WriteLine($"{weapon.name} fired {shot.name} (recoil {weapon.recoil}).");
    Engine.Step(0.02f, 400);
    Console.WriteLine($"  after 8 s: target health {target.GetComponent<HealthHandler>().health:0.##}, shooter health {shooter.GetComponent<HealthHandler>().health:0.##}");
}
