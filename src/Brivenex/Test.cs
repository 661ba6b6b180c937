/*
 * MonoBehaviour whose Start calls a private Initialize with an empty body, so adding it to an
 * object adds no behaviour of its own.
 */
using Brivenex.Camera;
using Brivenex.City;
using Brivenex.Equipment;
using Brivenex.UserInterface;
using UnityEngine;

namespace Brivenex
{
    public class Test : MonoBehaviour
    {
        //****************************************************************************************************
        //****************************************************************************************************

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
