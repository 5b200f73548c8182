/*
 * Checks an uploaded file's lowercased extension against a fixed set for images or for documents.
 * It returns the extension, or throws InvalidOperationException with a message that lists the
 * accepted types.
 */
using Microsoft.AspNetCore.Http;

namespace BusinessRepository.Services.Data
{
    // The extension an uploaded file is stored under, taken only from the types that upload accepts.
    public static class UploadExtensions
    {
        private static readonly HashSet<string> ImageExtensions = new() { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic", ".heif" };
        private static readonly HashSet<string> DocumentExtensions = new() { ".pdf", ".jpg", ".jpeg", ".png", ".doc", ".docx", ".xls", ".xlsx" };

        public static string Image(IFormFile file) =>
            Allowed(file, ImageExtensions, "Invalid image type. Only JPG, JPEG, PNG, GIF, BMP, WEBP, HEIC and HEIF files are allowed.");

        public static string Document(IFormFile file) =>
            Allowed(file, DocumentExtensions, "Invalid document type. Only PDF, JPG, JPEG, PNG, DOC, DOCX, XLS and XLSX files are allowed.");

        private static string Allowed(IFormFile file, HashSet<string> allowed, string message)
        {
            // GetExtension keeps the dot, so "Scan.PDF" gives ".pdf". A name with no extension
            // gives an empty string, which no set holds, so it throws. Only the file name is
            // checked, not its content.
            var extension = (Path.GetExtension(file.FileName) ?? string.Empty).ToLowerInvariant();
            if (!allowed.Contains(extension))
                throw new InvalidOperationException(message);
            return extension;
        }
    }
}
