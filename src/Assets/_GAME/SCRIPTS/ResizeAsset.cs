/*
 * On Start, and only when Utility.CheckForIPAD accepts the screen ratio, applies serialized scales
 * and positions to the UI objects at the same indexes, then sets panel clip ranges.
 */
using UnityEngine;

public class ResizeAsset : MonoBehaviour 
{
	[SerializeField]
	private Vector3[] m_scale;
	[SerializeField]
	private Vector3[] m_position;
	[SerializeField]
	private GameObject[] m_UIAssets;
	[SerializeField]
	private Vector2[] m_panelscale;
	[SerializeField]
	private Vector2[] m_panelpos;
	[SerializeField]
	private UIPanel[] m_panel = null;
	// Use this for initialization
	void Start () {
		if (Utility.CheckForIPAD())
		{
			if ( m_UIAssets != null)
			{
				for (int i = 0; i < m_scale.Length; i++)
				{
					// Entries past the end of m_UIAssets are skipped, so the scale and position
					// arrays may be longer than the object list.
					if (i < m_UIAssets.Length)
					{
						// A zero z keeps the object's current z; for example (2, 2, 0) sets x and
						// y to 2 and leaves z as it was.
						float newscale_z = (m_scale[i].z == 0) ? m_UIAssets[i].transform.localScale.z : m_scale[i].z;
						m_UIAssets[i].transform.localScale = new Vector3(m_scale[i].x, m_scale[i].y, newscale_z);
					}
				}
				for (int i = 0; i < m_position.Length; i++)
				{
					if (i < m_UIAssets.Length)
					{
						float newpos_z = (m_position[i].z == 0) ? m_UIAssets[i].transform.localPosition.z : m_position[i].z;
						m_UIAssets[i].transform.localPosition = new Vector3(m_position[i].x, m_position[i].y, newpos_z);
					}
				}
				
				
			}
			
			// Clip ranges are written only when both arrays have exactly one entry per panel; any
			// length mismatch leaves every panel unchanged.
			if (m_panel != null && m_panelscale.Length == m_panel.Length && m_panelpos.Length == m_panel.Length)
			{
				for (int i = 0; i < m_panel.Length; i++)
				{
					m_panel[i].clipRange = new Vector4(m_panelscale[i].x, m_panelscale[i].y,m_panelpos[i].x, m_panelpos[i].y);
				}
			}
		}	
	}
}
