/*
 * Builds a static list of three-string category mappings from the CashRegisterConfigurationSection
 * the first time Categories is used, then lets callers read, add and remove entries. If the
 * section is missing or of another type, the list stays empty.
 */
using System.Collections.Generic;

namespace Brarovo.Front.Api.PrinterCustom.AppConfig.Data
{
	public class Category
	{
		private string braratroCode;
		private string braratroItem;
		private string customItem;

		public string BraratroCode => braratroCode;

		public string BraratroItem => braratroItem;

		public string CustomItem => customItem;

		public Category(string _braratroCode, string _braratroItem, string _customItem)
		{
			braratroCode = _braratroCode;
			braratroItem = _braratroItem;
			customItem = _customItem;
		}
	}

	public static class Categories
	{
		private static readonly List<Category> _categoriesList;

		public static IEnumerable<Category> CategoriesList
		{
			get
			{
				// Yields from the live list, so adding or removing while a caller is still
				// enumerating makes List<T> throw on the next step.
				foreach (var category in _categoriesList)
				{
					yield return category;
				}
			}
		}

		static Categories()
		{
			_categoriesList = new List<Category>();

			if (!(System.Configuration.ConfigurationManager.GetSection("CashRegisterConfigurationSection") is CashRegisterConfigurationSection urlList))
				return;

			foreach (CategoryElement category in urlList.Categories)
			{
				AddCategory(new Category(category.BraratroCode, category.BraratroItem, category.CustomItem));
			}
		}

		public static void AddCategory(Category _category)
		{
			if (_categoriesList == null)
				return;

			// Category keeps default reference equality, so only the same instance counts as a
			// duplicate; equal-valued copies are all kept.
			if (!_categoriesList.Contains(_category))
				_categoriesList.Add(_category);
		}

		public static void RemoveCategory(Category _category)
		{
			if (_categoriesList == null)
				return;

			if (_categoriesList.Contains(_category))
				_categoriesList.Remove(_category);
		}
	}
}
