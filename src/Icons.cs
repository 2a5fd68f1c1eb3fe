using UnityEngine;

namespace SurvivalNeeds
{
    /// <summary>
    /// The panel's and the effects' sprites. The art is missing, so each is a blank placeholder
    /// cut from a white texture.
    /// </summary>
    public static class Icons
    {
        public static readonly Sprite Rounded = Blank("Rounded");
        public static readonly Sprite Hunger = Blank("Hunger");
        public static readonly Sprite Thirst = Blank("Thirst");
        public static readonly Sprite Energy = Blank("Energy");

        private static Sprite Blank(string name)
        {
            Sprite s = Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }
}
