namespace Velravex.Presentation.Controls.PictureEditorElements
{
	/// <summary>
	/// 图片编辑工具
	/// </summary>
	public enum DrawTool
	{
		/// <summary>无</summary>
		None,
		/// <summary>箭头工具</summary>
		Arrow,
		/// <summary>文本工具</summary>
		Text,
		/// <summary>矩形工具</summary>
		Rectangle,
		/// <summary>椭圆工具</summary>
		Ellipse,
		/// <summary>选择工具</summary>
		Select,
		/// <summary>拷贝工具</summary>
		Copy,
		/// <summary>编辑工具</summary>
		Edit,
		/// <summary>模糊工具</summary>
		Blur,
		/// <summary>删除工具</summary>
		Delete
	}
}
