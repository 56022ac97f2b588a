/*
 * Checks what loading the plugin leaves behind. The log must warn that the Color value 'green-ish'
 * can't be read and must end with the loaded message. The written config must hold all six
 * sections, 35 settings and each listed value as it was edited.
 */
using System.Linq;
using Xunit;

public class LoadTests
{
    [Fact]
    public void Load_WritesEverySetting_KeepsEditedValues_AndWarnsAboutAnUnreadableColor()
    {
        Assert.Contains("[Warning: PoisonGuns] Could not read Color 'green-ish', using default green.", Game.LoadLog);
        Assert.EndsWith("[Info: PoisonGuns] PoisonGuns 1.1.2 loaded.", Game.LoadLog.Trim());

        foreach (var section in new[] { "General", "PoisonBullet", "PoisonRocket", "PoisonSeeker", "PoisonGrenade", "PoisonEffect" })
            Assert.Contains("[" + section + "]", Game.LoadConfig);
        // Counts only key/value lines and skips # comment lines, so 35 is the number of settings
        // written.
        Assert.Equal(35, Game.LoadConfig.Split('\n').Count(line => !line.StartsWith("#") && line.Contains(" = ")));
        foreach (var line in new[] { "Speed = 20", "Color = green-ish", "ReplaceSnakeGuns = true", "TemplateWeapon = Pistol",
                     "ShotgunPelletSpread = 7", "SpinSpeed = 401", "BlastRadius = 4.5", "TickInterval = 0.5", "MaxStackedDoses = 3" })
            Assert.Contains(line, Game.LoadConfig);
    }
}
