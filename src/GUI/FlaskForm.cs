/*
 * Declares no members of its own, so it behaves exactly as NGUIForm while being a separate
 * component type.
 */
using UnityEngine;
using TallaRen;

namespace TallaRen.GUI
{
    public class FlaskForm : NGUIForm
    {
    }
}
