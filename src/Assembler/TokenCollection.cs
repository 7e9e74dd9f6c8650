using System;
using System.Collections.Generic;

namespace Assembler
{
    /// <summary>
    /// A class that contains the tokenized parsed items
    /// </summary>
    public class TokenCollection
    {
        /// <summary>
        /// Public so callers can edit the list directly. Only Add and AddToken drop null; writes
        /// through Items or the indexer setter do not.
        /// </summary>
        public List<Token> Items = new List<Token>();

        /// <summary>
        /// Gets the token statement's number of items
        /// </summary>
        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Gets a token item by its index
        /// </summary>
        public Token this[int index]
        {
            // Reading past the end gives null through GetToken, but the setter writes through List
            // and throws for an index at or past Count.
            get { return GetToken(index); }
            set { Items[index] = value; }
        }

        /// <summary>
        /// Clones a new deep copy of the token statement including all items
        /// </summary>
        /// <returns>The newly cloned object</returns>
        public TokenCollection Clone()
        {
            TokenCollection collection = new TokenCollection();

            foreach (Token token in Items)
            {
                // Each token is cloned, so changing a token in the copy leaves this collection's
                // tokens as they were.
                collection.Items.Add(token.Clone());
            }

            return collection;
        }

        /// <summary>
        /// Adds a token to the end of the statement list
        /// </summary>
        public void Add(Token item)
        {
            // A null item is dropped silently, so Count can be lower than the number of Add calls.
            if (item != null)
            {
                Items.Add(item);
            }
        }

        /// <summary>
        /// Adds a token item to the end of the statement list
        /// </summary>
        public void AddToken(Token item)
        {
            Add(item);
        }

        /// <summary>
        /// Clears the statement list
        /// </summary>
        public void Clear()
        {
            Items.Clear();
        }

        /// <summary>
        /// Retrieves a token from the statement list and gets its value or returns null if out of bounds
        /// </summary>
        /// <param name="index">The index of the token item</param>
        /// <returns>The token as the parsed type</returns>
        public Token GetToken(int index)
        {
            // An index at or past Count returns null instead of throwing.
            if (Items.Count > index)
            {
                return Items[index];
            }

            return null;
        }

        /// <summary>
        /// Returns the first occurring index for the selected token type
        /// </summary>
        /// <param name="type">The token type to examine</param>
        /// <returns>The found token index or -1 if not found</returns>
        public int GetTokenIndex(TokenTypes type)
        {
            int index = 0;

            foreach (Token token in Items)
            {
                if (token.Type == type)
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        /// <summary>
        /// Returns the token type of the selected index or None if out of bounds
        /// </summary>
        public TokenTypes GetTokenType(int index)
        {
            // Any index at or past Count reads as None, which is what FindPattern compares against
            // there.
            return (GetToken(index)?.Type) ?? TokenTypes.None;
        }

        /// <summary>
        /// Gets the token item of the selected type in the statement or null if not found
        /// </summary>
        /// <param name="type">The token type to examine</param>
        /// <returns>The token item or null if not found</returns>
        public Token GetTokenByType(TokenTypes type)
        {
            foreach (Token token in Items)
            {
                if (token.Type == type)
                {
                    return token;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first invalid token found
        /// </summary>
        public Token GetInvalidToken()
        {
            foreach (Token token in Items)
            {
                if (token.ErrorType != TokenErrorTypes.None)
                {
                    return token;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first invalid token error type, or none
        /// </summary>
        public TokenErrorTypes GetTokenError()
        {
            // None means either that no token has an error or that the collection is empty.
            return (GetInvalidToken()?.ErrorType) ?? TokenErrorTypes.None;
        }

        /// <summary>
        /// Removes the token item from the statement list by its index
        /// </summary>
        /// <param name="index">The index of the token item</param>
        public void RemoveToken(int index)
        {
            // An index at or past Count is ignored.
            if (Items.Count > index)
            {
                Items.RemoveAt(index);
            }
        }

        /// <summary>
        /// Removes all occurrences of the selected token type from the statement
        /// </summary>
        /// <param name="type">The token type to remove</param>
        public void RemoveToken(TokenTypes type)
        {
            // Matches are gathered first because removing from Items inside its own foreach would
            // invalidate the enumerator.
            List<Token> remove = new List<Token>();

            foreach (Token token in Items)
            {
                if (token.Type == type)
                {
                    remove.Add(token);
                }
            }

            foreach (Token token in remove)
            {
                Items.Remove(token);
            }

            remove.Clear();
        }

        /// <summary>
        /// Removes all occurrences of the selected token type from the statement
        /// </summary>
        /// <param name="type">The token type to remove</param>
        public void RemoveTokenByType(TokenTypes type)
        {
            RemoveToken(type);
        }

        /// <summary>
        /// Removes the token items from the statement list starting at the provided index
        /// </summary>
        /// <param name="index">The index of the token item</param>
        public void RemoveTokens(int index)
        {
            // Trims everything from index to the end, one item at a time. For example, with 5
            // items and index 2, items 0 and 1 remain. An index at or past Count removes nothing.
            while (Items.Count > index)
            {
                RemoveToken(index);
            }
        }

        /// <summary>
        /// Counts how many instances of the selected token type exist in the statement
        /// </summary>
        /// <param name="type">The token type to examine</param>
        /// <returns>The number of instances</returns>
        public int CountTokenType(TokenTypes type)
        {
            int count = 0;

            foreach (Token token in Items)
            {
                if (token.Type == type)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Checks to see if the statement matches a series of token items
        /// </summary>
        /// <param name="list">The list of token items to compare</param>
        /// <returns>True if the list is a complete match or False if it does not match</returns>
        public bool IsMatchingPattern(params TokenTypes[] list)
        {
            // This is an exact match with no wildcards, unlike FindPattern. An empty pattern
            // matches only an empty collection.
            if (Items.Count != list.Length)
            {
                return false;
            }

            int index = 0;

            foreach (TokenTypes type in list)
            {
                if (Items[index].Type != type)
                {
                    return false;
                }

                index++;
            }

            return true;
        }

        /// <summary>
        /// Finds a series of token items within the statement and returns the matching index or -1 if not found
        /// </summary>
        /// <param name="list">The list of token items to look for</param>
        /// <returns>The matching index or -1 if not found</returns>
        public int FindPattern(params TokenTypes[] list)
        {
            // A pattern longer than the collection can never match.
            if (Items.Count >= list.Length)
            {
                // Every start that leaves room for the whole pattern is tried. For example, 5
                // items and 3 pattern types try starts 0, 1 and 2.
                for (int i = 0; i + list.Length <= Items.Count; i++)
                {
                    bool found = true;

                    for (int j = 0; j != list.Length; j++)
                    {
                        TokenTypes type = GetTokenType(i + j);
                        TokenTypes patternType = list[j];

                        // Any matches every token type, including None.
                        if (patternType == TokenTypes.Any)
                        {
                            continue;
                        }
                        else if (patternType == TokenTypes.NotNumber)
                        {
                            // NotNumber matches every type except Number.
                            if (type == TokenTypes.Number)
                            {
                                found = false;
                                break;
                            }
                        }
                        else if (patternType == TokenTypes.StringOrCharacter)
                        {
                            // StringOrCharacter matches either quote type and nothing else.
                            if (type == TokenTypes.QuoteDouble || type == TokenTypes.QuoteSingle)
                            {
                                continue;
                            }
                            else
                            {
                                found = false;
                                break;
                            }
                        }
                        else if (type != patternType)
                        {
                            found = false;
                            break;
                        }
                    }

                    if (found)
                    {
                        // The lowest matching start wins. An empty pattern returns 0, because the
                        // inner loop never runs.
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Finds a series of token items within the statement and returns the matching index or -1 if not found
        /// </summary>
        /// <param name="list">The list of token items to look for</param>
        /// <returns>The matching index or -1 if not found</returns>
        public int FindPattern(List<TokenTypes> list)
        {
            return FindPattern(list.ToArray());
        }
    }
}
