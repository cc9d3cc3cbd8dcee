/*
 * An attribute whose constructor takes an author name but stores nothing.
 */
using System;

namespace WestModel
{
    class AuthorAttribute : Attribute
    {
        public AuthorAttribute(string authorName) { }
    }
}
