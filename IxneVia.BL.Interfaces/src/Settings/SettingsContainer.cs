/*
 * Base for category-level settings. It fixes the Category and the Key passed to Setting, either
 * from a Category value's description or from a custom key with Category set to Dynamic. It also
 * offers a reflection-based null check.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Reflection;
using IxneVia.Client.CommonUtils.ClassExtensions;
using System;

namespace IxneVia.BL.Interfaces.Settings
{
	public abstract class SettingsContainer : Setting
	{
		[JsonIgnore]
		public Category Category { get; protected set; }

		[JsonIgnore]
		public string CustomCategoryKey { get; protected set; } = "";

		public SettingsContainer(Category category) : base(category.GetDescription())
		{
			this.Category = category;
		}

		protected SettingsContainer(string customCategoryKey) : base(customCategoryKey)
		{
			this.Category = Category.Dynamic;
			this.CustomCategoryKey = customCategoryKey;
		}


		public virtual bool EnsureNoNulls()
		{
			// Checks every public property, including inherited ones. For example, a
			// SoundsSettings with Volume unset adds "Volume provided with an invalid value" and
			// the method returns false.
			var nullPropsNames = GetType().GetProperties().Where(prop => prop.GetValue(this) == null).Select(nullProp => nullProp.Name);
			foreach (var nullPropsName in nullPropsNames)
			{
				this.Errors.Add(nullPropsName + " provided with an invalid value");
			}

			return nullPropsNames.Count() == 0;
		}
	}
}
