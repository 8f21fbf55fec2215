// The start: plays the loader's and the game's part for one local match through the stand-ins.
using System;
using System.Linq;
using BoplBotl.Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

const float Frame = 1f / 60f;

Host.LoadPlugin();
Host.StartGame();

// The character select screen: the human has joined box 0; box 1's bot button gets a click.
CharacterSelectHandler select = Host.CharacterSelect(0);
Engine.RunFrame(Frame);
Image botButton = UnityEngine.Object.FindObjectsOfType<Image>().Where(i => i.name == "BoplBotl Bot Button")
    .OrderBy(i => i.transform.position.x).ElementAt(1);
EventSystem.current.Click(Host.ScreenCentre(botButton));
Engine.RunFrame(Frame);
Console.WriteLine("Bot button under " + select.characterSelectBoxes[1].name + ": " + Host.Label(botButton));

// The ability picker wakes, and the human picks Bot-L and the bow.
Host.AbilityPicker();
Player human = Host.AddHuman(1, 0);
human.Abilities.Add(Host.Ability("Bot-L"));
human.Abilities.Add(Host.Ability("Bow"));

// Everyone is ready: the match starts on a level of three platforms.
CharacterSelectHandler.startButtonAvailable = true;
CharacterSelectHandler.allReadyForMoreThanOneFrame = true;
select.TryStartGame_inner();
GameSessionHandler session = Host.Level();
session.SpawnPlayers();

void Tick(int ticks)
{
    for(int i = 0; i < ticks; i++)
    {
        Updater.TickSimulation();
        if(Updater.SimulationTicks % 30 != 0) continue;
        foreach(Player p in PlayerHandler.Get().PlayerList().Where(p => !p.IsLocalPlayer))
        {
            Player.InputProfile input = p.Input;
            Console.WriteLine($"tick {Updater.SimulationTicks,3}: bot {p.Id} at {p.Position} stick {input.joystickAngle,3} jump {input.jump,-5} abilities {input.firstAbility}/{input.secondAbility}/{input.thirdAbility}");
        }
    }
}

Tick(240);

// The human casts Bot-L, as the game enters the instant ability.
SlimeController humanSlime = UnityEngine.Object.FindObjectsOfType<SlimeController>().First(s => s.playerNumber == human.Id);
InstantAbility botL = humanSlime.abilities.OfType<InstantAbility>().First(a => a.name.Contains("Bot-L"));
botL.EnterAbility(new PlayerInfo { playerId = human.Id, slimeController = humanSlime, position = human.Position });
Tick(240);

GameSessionHandler.ActivateWinnerTriangle();
Console.WriteLine("Winner shown; players left: " + string.Join(", ", PlayerHandler.Get().PlayerList().Select(p => p.Id)));
