using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

/// <summary>
/// SOAP client of the book vault (sign-in, the user's books and loans, delete, restore,
/// download addresses). The address comes from BookVaultSettings.Current.BookVaultUrl.
/// </summary>
[WebServiceBinding(Name = "BookVaultSoap", Namespace = BookVault.Namespace)]
public class BookVault : SoapHttpClientProtocol
{
    /// <summary>XML namespace of the book vault's messages.</summary>
    public const string Namespace = "http://tempuri.org/";

    /// <summary>
    /// Signs a patron in by its BookVault UUID and password hash. ReturnCode 200 is success,
    /// 203 an unknown user.
    /// </summary>
    [SoapDocumentMethod(Namespace + "Login", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
    public LoginResult Login(string uuid, string password, int storeId)
    {
        return (LoginResult)Invoke("Login", new object[] { uuid, password, storeId })[0];
    }

    /// <summary>
    /// Lists the books the signed-in user holds. ReturnCode 300 is success.
    /// </summary>
    [SoapDocumentMethod(Namespace + "GetUserBooks", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
    public GetUserBooksResult GetUserBooks(string token)
    {
        return (GetUserBooksResult)Invoke("GetUserBooks", new object[] { token })[0];
    }

    /// <summary>
    /// Lists the user's loans with their expiry. ReturnCode 300 is success.
    /// </summary>
    [SoapDocumentMethod(Namespace + "GetLoanerHistory", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
    public GetLoanerHistoryResult GetLoanerHistory(string token)
    {
        return (GetLoanerHistoryResult)Invoke("GetLoanerHistory", new object[] { token })[0];
    }

    /// <summary>
    /// Removes a book from the vault; transactionType is 2 for YMB titles, otherwise 1.
    /// ReturnCode 110 is a failed early return.
    /// </summary>
    [SoapDocumentMethod(Namespace + "DeleteBook", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
    public DeleteBookResult DeleteBook(string token, string isbn, int transactionType)
    {
        return (DeleteBookResult)Invoke("DeleteBook", new object[] { token, isbn, transactionType })[0];
    }

    /// <summary>
    /// Makes a deleted book active again; transactionType is 2 for YMB titles, otherwise 1.
    /// </summary>
    [SoapDocumentMethod(Namespace + "RestoreBook", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
    public BookVaultResult RestoreBook(string token, string isbn, int transactionType)
    {
        return (BookVaultResult)Invoke("RestoreBook", new object[] { token, isbn, transactionType })[0];
    }

    /// <summary>
    /// Asks for the download address of a book (transactionType from
    /// <see cref="BookVaultBookTransactionType"/>, clientInfo the ClientInfo XML).
    /// </summary>
    [SoapDocumentMethod(Namespace + "RequestClientDownloadWithTokenEx", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
    public RequestDownloadResult RequestClientDownloadWithTokenEx(string token, string isbn, int transactionType, string clientInfo)
    {
        return (RequestDownloadResult)Invoke("RequestClientDownloadWithTokenEx", new object[] { token, isbn, transactionType, clientInfo })[0];
    }

    /// <summary>
    /// Sends a forgotten PIN to the patron; with an empty name it only shows that the vault
    /// answers.
    /// </summary>
    [SoapDocumentMethod(Namespace + "ForgetPin", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
    public BookVaultResult ForgetPin(string userName)
    {
        return (BookVaultResult)Invoke("ForgetPin", new object[] { userName })[0];
    }
}

/// <summary>
/// Return code and message of a book vault call.
/// </summary>
[XmlType(Namespace = BookVault.Namespace)]
[XmlInclude(typeof(LoginResult)), XmlInclude(typeof(GetUserBooksResult)), XmlInclude(typeof(GetLoanerHistoryResult)), XmlInclude(typeof(DeleteBookResult)), XmlInclude(typeof(RequestDownloadResult))]
public class BookVaultResult
{
    /// <summary>Gets or sets the vault's return code.</summary>
    public int ReturnCode { get; set; }

    /// <summary>Gets or sets the vault's message.</summary>
    public string Message { get; set; }
}

/// <summary>Answer of <see cref="BookVault.Login"/>.</summary>
[XmlType(Namespace = BookVault.Namespace)]
public class LoginResult : BookVaultResult
{
    /// <summary>Gets or sets the session token.</summary>
    public string Token { get; set; }

    /// <summary>Gets or sets the token's lifetime in seconds.</summary>
    public int Timeout { get; set; }
}

/// <summary>Answer of <see cref="BookVault.GetUserBooks"/>.</summary>
[XmlType(Namespace = BookVault.Namespace)]
public class GetUserBooksResult : BookVaultResult
{
    /// <summary>Gets or sets the user's books.</summary>
    public BookOwnershipInfoEx[] Contents { get; set; }
}

/// <summary>Answer of <see cref="BookVault.GetLoanerHistory"/>.</summary>
[XmlType(Namespace = BookVault.Namespace)]
public class GetLoanerHistoryResult : BookVaultResult
{
    /// <summary>Gets or sets the user's loans.</summary>
    public BookOwnershipInfo[] Contents { get; set; }
}

/// <summary>Answer of <see cref="BookVault.DeleteBook"/>.</summary>
[XmlType(Namespace = BookVault.Namespace)]
public class DeleteBookResult : BookVaultResult
{
}

/// <summary>Answer of <see cref="BookVault.RequestClientDownloadWithTokenEx"/>.</summary>
[XmlType(Namespace = BookVault.Namespace)]
public class RequestDownloadResult : BookVaultResult
{
    /// <summary>Gets or sets the address the book file is downloaded from.</summary>
    public string Url { get; set; }
}

/// <summary>
/// A book the user holds in the vault.
/// </summary>
[XmlType(Namespace = BookVault.Namespace)]
[XmlInclude(typeof(BookOwnershipInfoEx))]
public class BookOwnershipInfo
{
    /// <summary>Gets or sets the ISBN.</summary>
    public string ISBN { get; set; }

    /// <summary>Gets or sets the vault's product id.</summary>
    public string ProductId { get; set; }

    /// <summary>Gets or sets the product type: 1 purchased, 2 pre-order or sample.</summary>
    public int ProductTypeId { get; set; }

    /// <summary>Gets or sets the transaction code (SAL, PSL, LND, PRE, PRO).</summary>
    public string TransactionType { get; set; }

    /// <summary>Gets or sets when a loan ends.</summary>
    public DateTime? ExpirationDate { get; set; }

    /// <summary>Gets or sets when the book was bought.</summary>
    public DateTime? PurchaseDate { get; set; }

    /// <summary>Gets or sets the record state; 1 is an active book.</summary>
    public int RecordStatusId { get; set; }
}

/// <summary>
/// A book of <see cref="BookVault.GetUserBooks"/>'s list.
/// </summary>
[XmlType(Namespace = BookVault.Namespace)]
public class BookOwnershipInfoEx : BookOwnershipInfo
{
}

/// <summary>
/// Transaction code of a download request.
/// </summary>
public enum BookVaultBookTransactionType
{
    /// <summary>A purchased book; the request asks for SOLMELIA DRM.</summary>
    Purchased = 1,
    /// <summary>A free book.</summary>
    Free = 2,
    /// <summary>A sample.</summary>
    Sample = 3
}

/// <summary>
/// Return codes of <see cref="BookVault.RequestClientDownloadWithTokenEx"/>.
/// </summary>
public enum BookVaultReturnCode
{
    /// <summary>The download address is in Url.</summary>
    Success = 400,
    /// <summary>The book is not out yet (a pre-order).</summary>
    Forbidden_BookNotAvailable = 403
}
