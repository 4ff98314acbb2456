namespace Common.Scripted
{
    /// <summary>The Lua "Music" object, over the engine's music player.</summary>
    public class Music : ScriptedClass
    {
        public void Play(string file)
        {
            Engine.Music.Play(file);
        }

        public void Stop()
        {
            Engine.Music.Stop();
        }
    }

    /// <summary>The Lua "Sound" object, over the engine's sound player.</summary>
    public class Sound : ScriptedClass
    {
        public void Play(string file)
        {
            Engine.Sound.PlayFromFile(file);
        }
    }

    /// <summary>The Lua "Window" object; no file names a member of it.</summary>
    public class Window : ScriptedClass
    {
    }
}

namespace Common.Scripted.UI
{
    // The Lua "Color" object and the parts of "UI" (UI itself is the engine's UIScripted); no
    // file names a member of them.
    public class UIColor : ScriptedClass { }
    public class UIInput : ScriptedClass { }
    public class UIDialog : ScriptedClass { }
    public class UISlider : ScriptedClass { }
    public class UIPicture : ScriptedClass { }
    public class UILabel : ScriptedClass { }
    public class UIButton : ScriptedClass { }
    public class UICheckBox : ScriptedClass { }
    public class UIRadioButton : ScriptedClass { }
    public class UITextBox : ScriptedClass { }
    public class UIListBox : ScriptedClass { }
    public class UIComboBox : ScriptedClass { }
}

namespace Common.Scripted.UI.Containers
{
    // The Lua "UI.Equipment", "UI.Spellbook" and "UI.Backpack" objects; no file names a member of
    // them.
    public class UIEquipment : ScriptedClass { }
    public class UISpellBooks : ScriptedClass { }
    public class UIBackpacks : ScriptedClass { }
}
