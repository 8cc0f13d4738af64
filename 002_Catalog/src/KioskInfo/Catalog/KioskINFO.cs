using Catalog;
using KioskInfo.Admin;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Data;
using System.IO;
using NestedSet;
using KioskInfo.User;
using System.Text;

namespace KioskInfo.Catalog
{
    /// <summary>
    /// Exposed to COM so that the kiosk's user interface script can reach the catalogue, basket and
    /// search.
    /// </summary>
    [ComVisible(true)]
    public class KioskCatalog
    {
        private static KioskCatalog instance;
        public NestedSet<CatalogInfo> set;
        public Product<ProductInfo> product;
        public ProductProperties productProperties;
        public Bin Bin;

        /// <summary>
        /// Корневые каталоги
        /// </summary>
        public CatalogCollection RootCatalogs;

        public OleDbConnection Connection;

        public static KioskCatalog Instance { get { return instance; } }

        public KioskCatalog(OleDbConnection connection)
        {
            Bin = new Bin();

            // The last constructed catalogue becomes the shared instance; the collections, nodes
            // and sort code below read it, so it must be built before any of them are used.
            instance = this;
            Connection = connection;
            // One command object is shared by the product and property readers.
            OleDbCommand command = new OleDbCommand("", connection);
            set = new NestedSet<CatalogInfo>(connection);
            product = new Product<ProductInfo>(command);
            productProperties = new ProductProperties(command);
            // The root catalogue list is loaded once here and reloaded when SortOrder changes.
            RootCatalogs = new CatalogCollection(set.GetRoot());
        }

        /// <summary>
        /// Возвращает каталог
        /// </summary>
        /// <param name="id">ID каталога</param>
        /// <returns>Каталог</returns>
        public Catalog GetCatalogByID(int id)
        {
            // Builds a new wrapper each call, so sub-catalogues and products are loaded again for
            // each returned catalogue.
            return new Catalog(set.PickupNode(id));
        }

        /// <summary>
        /// Возвращает товар
        /// </summary>
        /// <param name="id">ID товара</param>
        /// <returns>Товар</returns>
        public ProductInfo GetProductByID(int id)
        {
            // Only the ID is set before the call; the rest of the fields are filled by product.Get
            // through the reference.
            ProductInfo prInfo = new ProductInfo();
            prInfo.ID = id;
            product.Get(ref prInfo);
            return prInfo;
        }

        /// <summary>
        /// Поиск товаров
        /// </summary>
        /// <param name="name">Поисковая строка</param>
        /// <param name="type">Тип поиска</param>
        /// <returns>Коллекция товаров</returns>
        public ProductCollection Find(string name, byte type)
        {
            return ProductCollection.Find(name, type);
        }

        /// <summary>
        /// Отображает форму для редактирования каталога
        /// </summary>
        public void ShowAdminForm()
        {
            FormAdmin form = new FormAdmin(FormUser.Instance);
            form.Show();
        }

        /// <summary>
        /// Returns the size of an image in pixels, or 0 by 0 when the file is missing.
        /// </summary>
        public Size GetImageSize(string filename)
        {
            Image image = null;
            Size size = new Size();
            try
            {
                // Relative names are resolved against the configured image library folder.
                if (Path.IsPathRooted(filename))
                {
                    image = Image.FromFile(filename);
                }
                else
                {
                    image = Image.FromFile(Config.GetAbsolutePath(Config.Instance.ImgLibraryDir + filename));
                }
                size.Width = image.Size.Width;
                size.Height = image.Size.Height;
                image.Dispose();
            }
            catch (FileNotFoundException)
            {
                size.Width = 0;
                size.Height = 0;
            }
            return size;
        }

        private byte sortOrder = 0;
        /// <summary>
        /// Порядок сортировки (1-по убыванию, 0-по возрастанию)
        /// </summary>
        public byte SortOrder
        {
            get { return sortOrder; }
            set
            {
                // Values other than 0 and 1 are ignored and the old order is kept.
                if (value < 2)
                {
                    sortOrder = value;
                    // Root catalogues are queried again because child lists are ordered by name in
                    // SQL at load time.
                    RootCatalogs = new CatalogCollection(set.GetRoot());
                }
            }
        }

        private byte sortField = 0;
        /// <summary>
        /// Поле для сортировки (1-стоймость, 0-название)
        /// </summary>
        public byte SortField
        {
            get { return sortField; }
            // Values other than 0 and 1 are ignored. Changing the field does not reload anything;
            // it only affects basket sorting.
            set { if (value < 2)sortField = value; }
        }
    }

    /// <summary>
    /// Каталог
    /// </summary>
    [ComVisible(true)]
    public class Catalog
    {
        private Node<CatalogInfo> node;
        private CatalogCollection subCatalogs;
        private ProductCollection products;

        public Catalog(Node<CatalogInfo> Node)
        {
            node = Node;
        }

        /// <summary>
        /// Подкаталоги
        /// </summary>
        public CatalogCollection SubCatalogs
        {
            // Sub-catalogues are loaded on first access and then kept for the life of this object.
            get
            {
                if (subCatalogs == null)
                    subCatalogs = new CatalogCollection(node);
                return subCatalogs;
            }
        }

        /// <summary>
        /// Товары
        /// </summary>
        public ProductCollection Products
        {
            get
            {
                // Products are loaded on first access by this catalogue's ID and then kept.
                if (products == null)
                    products = new ProductCollection(Info.ID);
                return products;
            }
        }

        /// <summary>
        /// Информация о каталоге
        /// </summary>
        public CatalogInfo Info { get { return node.Info; } }

        /// <summary>
        /// Родительский каталог
        /// </summary>
        public Catalog Parent { get { return new Catalog(node.Parent); } }

        /// <summary>
        /// ID родительского каталога
        /// </summary>
        public int ParentID
        {
            get
            {
                // The root has no parent, so -1 is returned.
                if (node.Parent != null)
                    return node.Parent.Info.ID;
                return -1;
            }
        }
    }

    /// <summary>
    /// Коллекция товаров
    /// </summary>
    [ComVisible(true)]
    public class ProductCollection
    {
        private int catalogID;
        private ProductInfo[] productsInfo;

        /// <summary>
        /// Кол-во
        /// </summary>
        public int Length;

        /// <summary>
        /// Used only by the search methods, which fill the array and Length themselves.
        /// </summary>
        private ProductCollection()
        {
        }

        public ProductCollection(int CatalogID)
        {
            // Length and the array come from two separate queries, so they are kept in step only
            // if the data does not change between them.
            catalogID = CatalogID;
            Length = KioskCatalog.Instance.product.Count(CatalogID);
            productsInfo = KioskCatalog.Instance.product.GetAll(CatalogID);
        }

        /// <summary>
        /// Возвращает товар по индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <returns>Товар</returns>
        public ProductInfo Get(int index)
        {
            // Out-of-range indexes return null instead of throwing.
            if (index < Length && index>-1)
                return productsInfo[index];
            return null;
        }

        /// <summary>
        /// Поиск нужных товаров по штриход коду
        /// </summary>
        /// <param name="barCode">Строка для поиска</param>
        /// <returns>Найденные товары</returns>
        public static ProductCollection FindByBarcode(string barCode)
        {
            ProductCollection productCollection = new ProductCollection();
            // A catalogue ID of -1 marks a collection built from a search rather than from one
            // catalogue.
            productCollection.catalogID = -1;
            productCollection.productsInfo = KioskCatalog.Instance.product.FindByBarcode(barCode, ref productCollection.Length);
            return productCollection;
        }

        /// <summary>
        /// Поиск нужных товаров
        /// </summary>
        /// <param name="name">Строка для поиска</param>
        /// <param name="type">Тип поиска</param>
        /// <returns>Найденные товары</returns>
        public static ProductCollection Find(string name, byte type)
        {
            ProductCollection productCollection = new ProductCollection();
            productCollection.catalogID = -1;
            // Type 0 searches by name, type 1 by barcode. Any other value leaves the array null
            // and Length 0.
            switch (type)
            {
                case 0:
                    productCollection.productsInfo = KioskCatalog.Instance.product.Find(name, ref productCollection.Length);
                    break;
                case 1:
                    productCollection.productsInfo = KioskCatalog.Instance.product.FindByBarcode(name, ref productCollection.Length);
                    break;
            }
            return productCollection;
        }
    }

    /// <summary>
    /// Коллекция каталогов
    /// </summary>
    [ComVisible(true)]
    public class CatalogCollection
    {
        /// <summary>
        /// Узлы
        /// </summary>
        private Node<CatalogInfo>[] nodes;

        /// <summary>
        /// Кол-во
        /// </summary>
        public int Length;

        /// <summary>
        /// Создает экземпляр коллекции каталогов
        /// </summary>
        /// <param name="parent">Родительский узел</param>
        public CatalogCollection(Node<CatalogInfo> parent)
        {
            // Length comes from the count query and nodes from the child query.
            Length = parent.Count;
            nodes = parent.GetChildren();
        }

        /// <summary>
        /// Возвращет каталог по индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <returns>Каталог</returns>
        public Catalog Get(int index)
        {
            // Out-of-range indexes return null.
            if (index < Length && index > -1)
                return new Catalog(nodes[index]);
            return null;
        }
    }

    /// <summary>
    /// Коллекция свойств товара
    /// </summary>
    [ComVisible(true)]
    public class ProductPropertiesCollection
    {
        private PropertyValue[] values;

        /// <summary>
        /// Кол-во
        /// </summary>
        public int Length;

        /// <summary>
        /// Создает экземпляр коллекции свойств товара
        /// </summary>
        /// <param name="ProductID">ID товара</param>
        public ProductPropertiesCollection(int ProductID)
        {
            values = KioskCatalog.Instance.productProperties.GetAll(ProductID);
            Length = values.Length;
        }

        /// <summary>
        /// Возвращает свойство по индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <returns>Свойство</returns>
        public PropertyValue Get(int index)
        {
            if (index < Length && index > -1)
                return values[index];
            return null;
        }
    }

    /// <summary>
    /// Информация о каталоге
    /// </summary>
    [ComVisible(true)]
    public class CatalogInfo: System.ICloneable
    {
        /// <summary>
        /// Название
        /// </summary>
        private string name;

        /// <summary>
        /// Id каталога
        /// </summary>
        private int id;

        /// <summary>
        /// Уровень каталога
        /// </summary>
        private int level;

        /// <summary>
        /// Левый узел
        /// </summary>
        private int left;

        /// <summary>
        /// Правый узел
        /// </summary>
        private int right;

        [DBFieldAttribute("CatalogName")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [PrimaryKeyAttribute, DBFieldAttribute("id")]
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        [DBFieldAttribute("l"), LevelFieldAttribute]
        public int Level
        {
            get { return level; }
            set { level = value; }
        }

        [LeftFieldAttribute, DBFieldAttribute("l_id")]
        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        [RightFieldAttribute, DBFieldAttribute("r_id")]
        public int Right
        {
            get { return right; }
            set { right = value; }
        }
        #region ICloneable Members

        /// <summary>
        /// Copies every stored field, giving a new object with the same values.
        /// </summary>
        public object Clone()
        {
            CatalogInfo info = new CatalogInfo();
            info.ID = ID;
            info.Level = Level;
            info.Left = Left;
            info.Right = Right;
            info.Name = Name;
            return info;
        }

        #endregion
    }

    /// <summary>
    /// Информация о товаре
    /// </summary>
    [ComVisible(true)]
    public class ProductInfo : IProductInfo
    {
        /// <summary>
        /// Id
        /// </summary>
        private int id;
        /// <summary>
        /// Id каталога
        /// </summary>
        private int catalogID;
        /// <summary>
        /// Короткое название
        /// </summary>
        private string shortName;
        /// <summary>
        /// Полное название
        /// </summary>
        private string longName;
        /// <summary>
        /// Путь к файлу с описанием
        /// </summary>
        private string descFile = "";
        /// <summary>
        /// Описание
        /// </summary>
        private string description = "";
        /// <summary>
        /// Цена
        /// </summary>
        private double price;
        /// <summary>
        /// Имя файла с картинкой
        /// </summary>
        private string img = "";
        /// <summary>
        /// Валюта
        /// </summary>
        private string currency;
        /// <summary>
        /// Единица измерения
        /// </summary>
        private byte measure;
        /// <summary>
        /// Свойства товара
        /// </summary>
        private ProductPropertiesCollection properties;

        /// <summary>
        /// ID
        /// </summary>
        [DBFieldAttribute("ID"), PrimaryKeyAttribute]
        public int ID 
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// ID каталога
        /// </summary>
        [DBFieldAttribute("CatalogID"), ForeignKeyAttribute]
        public int CatalogID
        {
            get { return catalogID; }
            set { catalogID = value; }
        }

        /// <summary>
        /// Короткое название
        /// </summary>
        [DBFieldAttribute("ShortName")]
        public string ShortName
        {
            get { return shortName; }
            set { shortName = value; }
        }

        /// <summary>
        /// Полное название
        /// </summary>
        [DBFieldAttribute("LongName")]
        public string LongName
        {
            get { return longName; }
            set { longName = value; }
        }

        /// <summary>
        /// Цена
        /// </summary>
        [DBFieldAttribute("Price")]
        public double Price
        {
            get { return price; }
            set { price = value; }
        }

        /// <summary>
        /// Валюта
        /// </summary>
        [DBFieldAttribute("сurr1")]
        public string Currency
        {
            get { return currency; }
            set { currency = value; }
        }

        /// <summary>
        /// Единица измерения
        /// </summary>
        [DBFieldAttribute("Measure")]
        public byte Measure
        {
            get { return measure; }
            set { measure = value; }
        }

        /// <summary>
        /// Путь к файлу с описанием
        /// </summary>
        [DBFieldAttribute("DescFile")]
        public string DescFile
        {
            get { return descFile; }
            set { descFile = value; }
        }

        /// <summary>
        /// Описание
        /// </summary>
        [DBFieldAttribute("Description")]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Имя файла с картинкой
        /// </summary>
        [DBFieldAttribute("Img")]
        public string Img
        {
            get { return img; }
            set { img = value; }
        }

        /// <summary>
        /// Свойства товара
        /// </summary>
        [ComVisible(true)]
        public ProductPropertiesCollection Properties
        {
            get 
            {
                // When no collection was assigned, each read loads a new collection for this
                // product's ID and does not keep it.
                if (properties == null)
                    return new ProductPropertiesCollection(ID);
                return properties;
            }
            set { properties = value; }
        }
    }

    /// <summary>
    /// Информация о товаре в корзине
    /// </summary>
    [ComVisible(true)]
    public class BinProductInfo:ProductInfo
    {
        /// <summary>
        /// Кол-во единиц товара
        /// </summary>
        private int itemsCount;

        public BinProductInfo()
        {
        }

        /// <summary>
        /// Копировать информацию о товаре
        /// </summary>
        /// <param name="info">Копируемая информация</param>
        public BinProductInfo(ProductInfo info)
        {
            CatalogID = info.CatalogID;
            ID = info.ID;
            ShortName = info.ShortName;
            Img = info.Img;
            Currency = info.Currency;
            DescFile = info.DescFile;
            Description = info.Description;
            LongName = info.LongName;
            Measure = info.Measure;
            Price = info.Price;
            ShortName = info.ShortName;
        }

        /// <summary>
        /// Кол-во единиц товара
        /// </summary>
        public int ItemsCount
        {
            get { return itemsCount; }
            set { itemsCount = value; }
        }

    }

    /// <summary>
    /// Shopping basket. Each product ID appears once; adding the same product again raises its
    /// count.
    /// </summary>
    [ComVisible(true)]
    public class Bin
    {
        /// <summary>
        /// Всего единиц товаров в корзине
        /// </summary>
        private int itemsCount;

        /// <summary>
        /// Список втоваров
        /// </summary>
        private List<BinProductInfo> Items;

        /// <summary>
        /// Создает экземпляр класса Bin
        /// </summary>
        public Bin()
        {
            itemsCount = 0;
            Items = new List<BinProductInfo>();
        }

        /// <summary>
        /// Очищает корзину
        /// </summary>
        public void Clear()
        {
            Items.Clear();
            itemsCount = 0;
        }
        
        /// <summary>
        /// Кол-во товаров в корзине
        /// </summary>
        public int Count { get { return Items.Count; } }

        /// <summary>
        /// Всего единиц товаров в корзине
        /// </summary>
        public int ItemsCount { get { return itemsCount; } }

        /// <summary>
        /// Сумма заказа
        /// </summary>
        public double Summa
        {
            get
            {
                // Total = sum of Price × ItemsCount over all lines. Example: 2 units at 10.5 and 1
                // at 4 give 25.
                double sum = 0;
                foreach (BinProductInfo prInfo in Items)
                    sum += prInfo.Price * prInfo.ItemsCount;
                return sum;
            }
        }

        /// <summary>
        /// Возвращает информацию о товаре из корзины
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <returns>Информация о товаре</returns>
        public BinProductInfo Get(int index)
        {
            // The index is not checked here; an index out of range throws.
            return Items[index];
        }

        /// <summary>
        /// Добавляет товар в корзину
        /// </summary>
        /// <param name="info">Добавляемый товар</param>
        /// <param name="count">Кол-во товара</param>
        public void Add(ProductInfo info, int count)
        {
            // The total is increased before the lookup, so it also counts units merged into an
            // existing line.
            itemsCount += count;
            // The predicate reads findID, so it is set just before the search and reset to -1
            // afterwards.
            findID = info.ID;
            BinProductInfo prInfo = Items.Find(PredicateBinProductInfo);
            findID = -1;
            if (prInfo != null)
            {
                prInfo.ItemsCount += count;
            }
            else
            {
                prInfo = new BinProductInfo(info);
                prInfo.ItemsCount = count;
                Items.Add(prInfo);
            }
        }

        /// <summary>
        /// Holds the ID for the predicate between setting it and the search, so searches on one
        /// basket must not run at the same time.
        /// </summary>
        private int findID;
        /// <summary>
        /// Предикат для поиска о индексе товара в корзине
        /// </summary>
        /// <param name="s">Информация о товаре</param>
        /// <returns>Правда, если у товара искомый ID</returns>
        private bool PredicateBinProductInfo(BinProductInfo s)
        {
            return s.ID == findID;
        }

        /// <summary>
        /// Поиск товара в корзине
        /// </summary>
        /// <param name="productID">ID товара</param>
        /// <returns>Найденный индекс или -1</returns>
        public int Find(int productID)
        {
            findID = productID;
            return Items.FindIndex(PredicateBinProductInfo);
        }

        /// <summary>
        /// Удаляет товар из корзины
        /// </summary>
        /// <param name="productID">ID товара</param>
        public void Remove(int productID)
        {
            // Removing an ID that is not in the basket does nothing.
            int findIndex = Find(productID);

            if (findIndex < 0)
                return;

            // The whole line is removed, so the unit total drops by its full count.
            itemsCount -= Items[findIndex].ItemsCount;
            Items.RemoveAt(findIndex);
        }

        /// <summary>
        /// Создает заказ
        /// </summary>
        /// <returns>Заказ</returns>
        public Order CreateOrder()
        {
            Aladdin.HASP.HaspFeature feature = Aladdin.HASP.HaspFeature.ProgNumDefault;
            string vendor_code = "YOUR_HASP_VENDOR_CODE";
            Aladdin.HASP.Hasp hasp = new Aladdin.HASP.Hasp(feature);

            byte[] vendorCodeData = System.Text.Encoding.Default.GetBytes(vendor_code);
            // Login into the default feature using the Vendor Code.
            Aladdin.HASP.HaspStatus status = hasp.Login(vendorCodeData);
            if (status != Aladdin.HASP.HaspStatus.StatusOk)
            {
                System.Windows.Forms.MessageBox.Show("Внимание!!!\nВы пользуйтесь пробной версией продукта", "Предупреждение", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
            // The key session is closed and released before the order is built.
            hasp.Logout();
            
            hasp.Dispose();
            return Order.CreateOrder(this);
        }

        /// <summary>
        /// Загружает заказ из БД
        /// </summary>
        /// <param name="ID">Номер заказа</param>
        /// <returns>Заказ</returns>
        public Order GetOrder(int ID)
        {
            return Order.GetOrder(ID);
        }

        /// <summary>
        /// Basket order: by short name when SortField is 0, otherwise by price; SortOrder 0 is
        /// ascending and 1 is descending.
        /// </summary>
        private int ComparisonBinProductInfo(BinProductInfo x, BinProductInfo y)
        {
            if (KioskCatalog.Instance.SortField == 0)
            {
                if (KioskCatalog.Instance.SortOrder == 0)
                {
                    return string.Compare(x.ShortName, y.ShortName);
                }
                else
                {
                    return string.Compare(y.ShortName, x.ShortName);
                }
            }
            else
            {
                // Equal prices compare as 0, so their relative order after sorting is not fixed.
                if (x.Price == y.Price)
                    return 0;
                if (x.Price > y.Price)
                {
                    if (KioskCatalog.Instance.SortOrder == 0)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                if (x.Price < y.Price)
                {
                    if (KioskCatalog.Instance.SortOrder == 0)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                return 1;
            }
        }

        /// <summary>
        /// Отсортировать
        /// </summary>
        public void Sort()
        {
            // List.Sort is not stable, so lines that compare equal may change places.
            Items.Sort(ComparisonBinProductInfo);
        }
    }
}
