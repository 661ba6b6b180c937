/*
 * Manages one character's wardrobe. Initialize selects the first face and skin and gathers the
 * Clothing under four holder objects (hats, heads, clothes, belts) into lists, keying each by
 * position. Two paths then pick pieces. Preview shows one piece of a kind, hides its siblings and
 * leaves the holder in place so the choice can change. SetItem moves the chosen piece onto Helmet
 * or Body and destroys the holder with the rest, a one-way step. Face and skin are only materials,
 * which ApplyFace and ApplySkin paint onto current pieces. GetRandom draws valid indices, and
 * GetData flattens every option into Data records.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.Customization
{
    public class Container : MonoBehaviour
    {
        /// <summary>
        /// The chosen head, clothes and belt are reparented here so they outlive their destroyed
        /// holders.
        /// </summary>
        [SerializeField]
        private Transform   m_Body;                 // Body of character.
        /// <summary>
        /// The chosen hat is reparented here.
        /// </summary>
        public Transform Helmet;                // Helmet onto which the hat will be attached.

        // Hat GameObjects.
        [SerializeField]
        private GameObject m_ContainerHats;

        // Head GameObjects.
        [SerializeField]
        private GameObject  m_ContainerHeads;

        // Face GameObjects.
        [SerializeField]
        private int         m_FaceIndex;
        /// <summary>
        /// The Current fields start null except face and skin, which Initialize sets; Preview and
        /// SetItem change them, and the Apply methods paint only the ones that are not null.
        /// </summary>
        private Clothing    m_CurrentHead;
        private ClothingMaterial m_CurrentFace;

        /// <summary>
        /// Material slot on the head mesh that ApplySkin fills with the skin material, as FaceIndex
        /// is the slot for the face; values above 2 land on slot 2 in Clothing.SetMaterial.
        /// </summary>
        [SerializeField]
        private int         m_SkinIndex;

        // Clothing GameObjects.
        [SerializeField]
        private GameObject  m_ContainerClothes; // Hierachy GameObject container for clothes.
        
        // Belt Gameobjects.
        [SerializeField]
        private GameObject  m_ContainerBelts;   // Belt GameObject container.

        // Character Colours etc.
        private Clothing                m_CurrentHat;
        private ClothingMaterial        m_CurrentSkin;
        private Clothing                m_CurrentClothes;
        private Clothing                m_CurrentBelt;

        /// <summary>
        /// The Populate methods fill these lists at runtime, unlike Faces and Skin, which come from
        /// the inspector.
        /// </summary>
        private List<Clothing>          m_Hats      = new List<Clothing>();
        private List<Clothing>          m_Heads     = new List<Clothing>();
        /// <summary>
        /// Faces and Skin must each hold at least one entry, because Initialize reads index 0 of
        /// both.
        /// </summary>
        [SerializeField]
        private List<ClothingMaterial>  m_Faces     = new List<ClothingMaterial>();
        [SerializeField]
        private List<ClothingMaterial>  m_Skin      = new List<ClothingMaterial>();
        private List<Clothing>          m_Clothes   = new List<Clothing>();
        private List<Clothing>          m_Belts     = new List<Clothing>();


        // Accessors.
        public Transform Body
        {
            get { return m_Body; }
            set { m_Body = value; }
        }

        public GameObject ContainerHats
        {
            get { return m_ContainerHats; }
            set { m_ContainerHats = value; }
        }

        public List<Clothing> Hats
        {
            get { return m_Hats; }
            set { m_Hats = value; }
        }

        public GameObject ContainerHeads
        {
            get { return m_ContainerHeads; }
            set { m_ContainerHeads = value; }
        }

        public List<Clothing> Heads
        {
            get { return m_Heads; }
            set { m_Heads = value; }
        }

        public List<ClothingMaterial> Faces
        {
            get { return m_Faces; }
            set { m_Faces = value; }
        }

        public int FaceIndex
        {
            get { return m_FaceIndex; }
            set { m_FaceIndex = value; }
        }

        public List<ClothingMaterial> Skin
        {
            get { return m_Skin; }
            set { m_Skin = value; }
        }

        public int SkinIndex
        {
            get { return m_SkinIndex; }
            set { m_SkinIndex = value; }
        }

        public GameObject ContainerClothes
        {
            get { return m_ContainerClothes; }
            set { m_ContainerClothes = value; }
        }

        public List<Clothing>           Clothes
        {
            get { return m_Clothes; }
            set { m_Clothes = value; }
        }

        public GameObject ContainerBelts
        {
            get { return m_ContainerBelts; }
            set { m_ContainerBelts = value; }
        }

        public List<Clothing> Belts
        {
            get { return m_Belts; }
            set { m_Belts = value; }
        }

        // Character Colours etc.
        public Clothing CurrentHat
        {
            get { return m_CurrentHat; }
            set { m_CurrentHat = value; }
        }

        public Clothing CurrentHead
        {
            get { return m_CurrentHead; }
            set { m_CurrentHead = value; }
        }

        public ClothingMaterial CurrentFace
        {
            get { return m_CurrentFace; }
            set { m_CurrentFace = value; }
        }

        public ClothingMaterial CurrentSkin
        {
            get { return m_CurrentSkin; }
            set { m_CurrentSkin = value; }
        }

        public Clothing CurrentClothes
        {
            get { return m_CurrentClothes; }
            set { m_CurrentClothes = value; }
        }

        public Clothing CurrentBelt
        {
            get { return m_CurrentBelt; }
            set { m_CurrentBelt = value; }
        }

        // Initialize container.
        public void Initialize()
        {
            // Set all materials to be the 0th index.
            CurrentFace = Faces[0];
            // These defaults give ApplySkin, ApplyFace and the previews a material before any
            // choice is made.
            CurrentSkin = Skin[0];

            // Populate lists.
            PopulateHats();
            // Expects one call per instance: the Populate methods append without clearing, so a
            // second call would list every piece twice with repeated keys.
            PopulateHeads();
            PopulateClothes();
            PopulateBelts();
        }

        // Populate hats.
        private void PopulateHats()
        {
            // The search includes inactive children, so pieces hidden in the prefab are found. Key
            // becomes the position in that search: the third hat found gets key 2.
            Clothing[] children = ContainerHats.GetComponentsInChildren<Clothing>(true);
            if (children.Length > 0)
            {
                for (int i = 0; i < children.Length; i++)
                {
                    Clothing clothing = children[i];
                    clothing.Key = i;
                    Hats.Add(clothing);
                }
            }
            else
            {
                // With no hats, the list stays empty and any hat key is out of range for SetHat
                // and PreviewHat.
                Debug.Log("<color=red>ERROR</color> Hat Clothing could not be found.");
            }
        }

        // Populate heads.
        private void PopulateHeads()
        {
            // Numbered like hats; keys of each kind start again at 0.
            Clothing[] children = ContainerHeads.GetComponentsInChildren<Clothing>(true);
            if (children.Length > 0)
            {
                for (int i = 0; i < children.Length; i++)
                {
                    Clothing child = children[i];
                    child.Key = i;
                    Heads.Add(child);
                }
            }
            else
            {
                Debug.Log("<color=red>ERROR</color> Head Clothing could not be found.");
            }
        }

        // Populate clothes.
        private void PopulateClothes()
        {
            // The clothes list is what SetItem and Preview use for ClothingType.BODY.
            Clothing[] children = ContainerClothes.GetComponentsInChildren<Clothing>(true);
            if (children.Length > 0)
            {
                for (int i = 0; i < children.Length; i++)
                {
                    Clothing child = children[i];
                    child.Key = i;
                    Clothes.Add(child);
                }
            }
            else
            {
                Debug.Log("<color=red>ERROR</color> Clothes Clothing could not be found.");
            }
        }

        // Populate belts.
        private void PopulateBelts()
        {
            Clothing[] children = ContainerBelts.GetComponentsInChildren<Clothing>(true);
            if (children.Length > 0)
            {
                for (int i = 0; i < children.Length; i++)
                {
                    Clothing child = children[i];
                    child.Key = i;
                    Belts.Add(child);
                }
            }
            else
            {
                Debug.Log("<color=red>ERROR</color> Belt Clothing could not be found.");
            }
        }

        // Set an item.
        public void SetItem(ClothingType type, int key)
        {
            // Final choice of a kind; types outside the six listed, such as INVALID, do nothing.
            switch(type)
            {
                case ClothingType.HAT:      { SetHat(key);      break; }
                case ClothingType.HEAD:     { SetHead(key);     break; }
                case ClothingType.FACE:     { SetFace(key);     break; }
                case ClothingType.SKIN:     { SetSkin(key);     break; }
                case ClothingType.BODY:     { SetClothes(key);  break; }
                case ClothingType.BELT:     { SetBelt(key);     break; }
            }
        }

        // Set hat.
        private void SetHat(int key)
        {
            // A key out of range, such as the -1 given to players, leaves no hat at all, because
            // the holder is still destroyed below.
            if (key >= 0 && key < Hats.Count)
            {
                // The chosen hat leaves the holder before the holder is destroyed, so it survives
                // while its siblings go with the holder.
                Hats[key].transform.parent = Helmet;
                Hats[key].gameObject.SetActive(true);
                CurrentHat = Hats[key];
            }

            // One-way: the holder and every unchosen hat are destroyed, so hats should not be
            // previewed or set again on this instance.
            Destroy(ContainerHats);
        }

        // Set head.
        private void SetHead(int key)
        {
            if (key >= 0 && key < Heads.Count)
            {
                // Heads, clothes and belts are reparented to Body, unlike hats, which go on
                // Helmet.
                Heads[key].transform.parent = Body;
                Heads[key].gameObject.SetActive(true);
                CurrentHead = Heads[key];
            }

            Destroy(ContainerHeads);
        }

        // Set face.
        private void SetFace(int key)
        {
            // Face and skin only select a material: nothing is destroyed, and the choice shows
            // once ApplyFace or ApplySkin runs.
            if (key >= 0 && key < Faces.Count)
            {
                CurrentFace = Faces[key];
            }
        }

        // Set skin.
        private void SetSkin(int key)
        {
            if(key >= 0 && key < Skin.Count)
            {
                CurrentSkin = Skin[key];
            }
        }

        // Set clothes.
        private void SetClothes (int key)
        {
            if (key >= 0 && key < Clothes.Count)
            {
                Clothes[key].transform.parent = Body;
                Clothes[key].gameObject.SetActive(true);
                CurrentClothes = Clothes[key];
            }

            // As with hats, an out-of-range key still destroys the holder, so no clothes remain.
            Destroy(ContainerClothes);
        }

        // Set belt.
        private void SetBelt(int key)
        {
            if (key >= 0 && key < Belts.Count)
            {
                Belts[key].transform.parent = Body;
                Belts[key].gameObject.SetActive(true);
                CurrentBelt = Belts[key];
            }

            Destroy(ContainerBelts);
        }

        // Get container data.
        public Data[]   GetData()
        {
            // Local variables.
            List<Data> data = new List<Data>();

            // Records come out grouped by kind in this order: hats, heads, faces, skin, clothes,
            // belts. Keys restart at 0 in each group, so with 2 hats and 3 heads the first five
            // records carry keys 0, 1, 0, 1, 2. Key together with ClothingType identifies an
            // option.
            for (int i = 0; i < Hats.Count; i++)
            {
                Data mData = new Data();
                mData.Initialize(Hats[i]);
                data.Add(mData);
            }

            for (int i = 0; i < Heads.Count; i++)
            {
                Data mData = new Data();
                mData.Initialize(Heads[i]);
                data.Add(mData);
            }




            for (int i = 0; i < Faces.Count; i++)
            {
                // Initialize does not number Faces and Skin, so their keys are set to list
                // position here, matching the indices SetFace and SetSkin use.
                Faces[i].Key = i;
                Data mData = new Data();
                mData.Initialize(Faces[i]);
                data.Add(mData);
            }

            for (int i = 0; i < Skin.Count; i++)
            {
                Skin[i].Key = i;
                Data mData = new Data();
                mData.Initialize(Skin[i]);
                data.Add(mData);
            }

            for (int i = 0; i < Clothes.Count; i++)
            {
                Data mData = new Data();
                mData.Initialize(Clothes[i]);
                data.Add(mData);
            }

            for (int i = 0; i < Belts.Count; i++)
            {
                Data mData = new Data();
                mData.Initialize(Belts[i]);
                data.Add(mData);
            }
            
            return data.ToArray();
        }

        // Preview custimization ahead of final selection.
        public void Preview(ClothingType type, int key = -1)
        {
            // The default key of -1 hides the whole kind for hats, heads, clothes and belts; face
            // and skin ignore it and keep the current material.
            switch(type)
            {
                case ClothingType.HAT:      { PreviewHat(key);          break; }
                case ClothingType.HEAD:     { PreviewHead(key);         break; }
                case ClothingType.FACE:     { PreviewFace(key);         break; }
                case ClothingType.SKIN:     { PreviewSkin(key);         break; }
                case ClothingType.BODY:     { PreviewClothes(key);      break; }
                case ClothingType.BELT:     { PreviewBelt(key);         break; }
            }
        }

        // Preview hat.
        private void PreviewHat(int key)
        {
            // Matches on Key, not list position; the two agree because Initialize numbers by
            // position. A key with no match shows the holder but no hat and leaves CurrentHat
            // unchanged.
            if (key >= 0)
            {
                ContainerHats.gameObject.SetActive(true);
                for (int i = 0; i < Hats.Count; i++)
                {
                    if (Hats[i].Key == key)
                    {
                        // Paints the shown hat with the current skin, so preview the skin first,
                        // or call ApplySkin afterwards, to see a new skin on it.
                        Hats[i].ApplySkin(CurrentSkin.Material);
                        Hats[i].gameObject.SetActive(true);
                        CurrentHat = Hats[i];
                    }
                    else
                    {
                        Hats[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // Hiding the holder hides every hat at once; clearing CurrentHat stops ApplySkin
                // from painting it.
                ContainerHats.gameObject.SetActive(false);
                CurrentHat = null;
            }
        }

        // Preview head.
        private void PreviewHead(int key)
        {
            // Same rules as PreviewHat, applied to heads.
            if (key >= 0)
            {
                ContainerHeads.gameObject.SetActive(true);
                for (int i = 0; i < Heads.Count; i++)
                {
                    if (Heads[i].Key == key)
                    {
                        Heads[i].ApplySkin(CurrentSkin.Material);
                        Heads[i].gameObject.SetActive(true);
                        CurrentHead = Heads[i];
                    }
                    else
                    {
                        Heads[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                ContainerHeads.gameObject.SetActive(false);
                CurrentHead = null;
            }

        }

        // Preview face.
        private void PreviewFace(int key)
        {
            if (key >= 0 && key < Faces.Count)
            {
                CurrentFace = Faces[key];
            }
        }

        // Preview skin.
        private void PreviewSkin(int key)
        {
            // Only swaps the current material; pieces keep their old colours until ApplySkin runs,
            // and face changes need ApplyFace.
            if (key >= 0 && key < Skin.Count)
            {
                CurrentSkin = Skin[key];
            }
        }

        // Preview clothes.
        private void PreviewClothes(int key)
        {
            // Same rules as PreviewHat, applied to clothes.
            if (key >= 0)
            {
                ContainerClothes.gameObject.SetActive(true);
                for (int i = 0; i < Clothes.Count; i++)
                {
                    if (Clothes[i].Key == key)
                    {
                        Clothes[i].ApplySkin(CurrentSkin.Material);
                        Clothes[i].gameObject.SetActive(true);
                        CurrentClothes = Clothes[i];
                    }
                    else
                    {
                        Clothes[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                ContainerClothes.gameObject.SetActive(false);
                CurrentClothes = null;
            }
        }

        // Preview belt.
        private void PreviewBelt(int key)
        {
            // Same rules as PreviewHat, applied to belts.
            if (key >= 0)
            {
                ContainerBelts.gameObject.SetActive(true);
                for (int i = 0; i < Belts.Count; i++)
                {
                    if (Belts[i].Key == key)
                    {
                        Belts[i].ApplySkin(CurrentSkin.Material);
                        Belts[i].gameObject.SetActive(true);
                        CurrentBelt = Belts[i];
                    }
                    else
                    {
                        Belts[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                ContainerBelts.gameObject.SetActive(false);
                CurrentBelt = null;
            }
        }

        // Apply face and skin changes.
        public void ApplyFace()
        {
            // Apply face.
            if(CurrentHead != null)
                CurrentHead.SetMaterial(FaceIndex, CurrentFace.Material);
        }

        /// <summary>
        /// Paints the skin renderers of every current piece with CurrentSkin, and the head also
        /// gets it in slot SkinIndex; needs CurrentSkin, which Initialize sets. ApplyFace, above,
        /// only sets slot FaceIndex of the current head.
        /// </summary>
        public void ApplySkin()
        {
            // Apply skin.
            if (CurrentHat != null)
                CurrentHat.ApplySkin(CurrentSkin.Material);

            if (CurrentHead != null)
            {
                CurrentHead.ApplySkin(CurrentSkin.Material);
                // When SkinIndex equals FaceIndex, this replaces the face material that ApplyFace
                // set.
                CurrentHead.SetMaterial(SkinIndex, CurrentSkin.Material);
            }

            if (CurrentClothes != null)
                CurrentClothes.ApplySkin(CurrentSkin.Material);

            if (CurrentBelt != null)
                CurrentBelt.ApplySkin(CurrentSkin.Material);
        }

        // Remove object.
        public void Remove()
        {
            // Destroys only this Container component; the GameObject and its pieces stay.
            Destroy(this);
        }

        /// <summary>
        /// Counts one below the enum: 0 is hat and 5 is belt; any other number, including 6,
        /// returns -1.
        /// </summary>
        public int GetRandom(int type)
        {
            switch(type)
            {
                case 0: { return GetRandom(ClothingType.HAT); }
                case 1: { return GetRandom(ClothingType.HEAD); }
                case 2: { return GetRandom(ClothingType.FACE); }
                case 3: { return GetRandom(ClothingType.SKIN); }
                case 4: { return GetRandom(ClothingType.BODY); }
                case 5: { return GetRandom(ClothingType.BELT); }
            }

            return -1;
        }

        public int GetRandom(ClothingType type)
        {
            switch (type)
            {
                // The integer upper bound is exclusive, so with 4 heads the key is 0 to 3, a valid
                // index; INVALID returns -1.
                case ClothingType.HAT:      { return Random.Range(0, Hats.Count); }
                case ClothingType.HEAD:     { return Random.Range(0, Heads.Count); }
                case ClothingType.FACE:     { return Random.Range(0, Faces.Count); }
                case ClothingType.SKIN:     { return Random.Range(0, Skin.Count); }
                case ClothingType.BODY:     { return Random.Range(0, Clothes.Count); }
                case ClothingType.BELT:     { return Random.Range(0, Belts.Count); }
            }

            return -1;
        }
    }
}
