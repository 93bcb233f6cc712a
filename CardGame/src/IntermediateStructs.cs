using Microsoft.Xna.Framework;

namespace IntermediateStructs
{
    /// <summary>
    /// Content data read through Content.Load; the game converts each into its runtime class.
    /// </summary>
    public struct Struct_Intermediate_Instructions_Chapter
    {
        public string Title;
        public string[] Textures;
    }

    public struct Struct_Intermediate_Story_Line_Parchment
    {
        public string Title;
        public string Story;
    }

    public struct Struct_Intermediate_Tutorial_Chapter
    {
        public string Header;
        public Struct_Intermediate_Tutorial_Screen[] Screens;
    }

    public struct Struct_Intermediate_Tutorial_Screen
    {
        public string Text;
        public Vector2 BoxPos;
        public int BoxSize;
        public string[] Components;
    }
}
