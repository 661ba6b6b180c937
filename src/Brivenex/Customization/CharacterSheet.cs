/*
 * Stores a character's look as integer keys for each clothing slot, together with a name, an adult
 * flag and a size scale, and is serializable for saving. SetPiece changes one slot at a time, and
 * Copy takes every field from another sheet.
 */
using UnityEngine;

namespace Brivenex.Customization
{
    [System.Serializable]
    public class CharacterSheet
    {
        [SerializeField]
        public int Hat;
        [SerializeField]
        public int Head;
        [SerializeField]
        public int Face;
        [SerializeField]
        public int Skin;
        [SerializeField]
        public int Body;
        [SerializeField]
        public int Belt;
        [SerializeField]
        public string Name = string.Empty;
        [SerializeField]
        public bool Adult = true;
        [SerializeField]
        public float Size = 1f;
        
        /// <summary>
        /// Sets the name and slots only; Adult and Size keep their current values.
        /// </summary>
        public void Initialize(string name, int hat, int head, int face, int skin, int body, int belt)
        {
            Name = name;
            Hat = hat;
            Head = head;
            Face = face;
            Skin = skin;
            Body = body;
            Belt = belt;
        }

        /// <summary>
        /// Reads Adult, so that flag must be set first: adults get 0.9 to 1.25, children 0.5 to
        /// 0.8.
        /// </summary>
        public void SetSize()
        {
            if (Adult)
                Size = Random.Range(0.9f, 1.25f);
            else
                Size = Random.Range(0.5f, 0.8f);
        }

        public void SetPiece(ClothingType type, int key)
        {
            // A ClothingType value not listed here leaves the sheet unchanged.
            switch (type)
            {
                case ClothingType.HAT: Hat = key; break;
                case ClothingType.HEAD: Head = key; break;
                case ClothingType.FACE: Face = key; break;
                case ClothingType.SKIN: Skin = key; break;
                case ClothingType.BODY: Body = key; break;
                case ClothingType.BELT: Belt = key; break;
            }
        }

        public void Copy(CharacterSheet characterSheet)
        {
            // A null source leaves this sheet unchanged.
            if (characterSheet != null)
            {
                Name = characterSheet.Name;
                Adult = characterSheet.Adult;
                Size = characterSheet.Size;

                Hat = characterSheet.Hat;
                Head = characterSheet.Head;
                Face = characterSheet.Face;
                Skin = characterSheet.Skin;
                Body = characterSheet.Body;
                Belt = characterSheet.Belt;
            }
        }
    }
}
