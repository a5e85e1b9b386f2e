<?xml version="1.0" encoding="UTF-8"?>
<!-- In-game clip dictionary modifications (read by the in-game animation preprocessor): dictionaries left out of
     the build, and per-folder dictionaries with the clips and anims they take in from elsewhere and leave out. -->
<ParserSchema xmlns="http://www.rockstargames.com/RageParserSchema">
  <structdef type="CDictionaryListing">
    <string name="basename" type="atString"/>
    <string name="overridename" type="atString"/>
  </structdef>
  <structdef type="CDictionaryInclusion">
    <string name="path" type="atString"/>
    <array name="listings" type="atArray"><struct type="CDictionaryListing"/></array>
  </structdef>
  <structdef type="CDictionaryEdit">
    <string name="dictionaryname" type="atString"/>
    <array name="inclusions" type="atArray"><struct type="CDictionaryInclusion"/></array>
    <array name="exclusions" type="atArray"><string type="atString"/></array>
  </structdef>
  <structdef type="CDictionaryNamespace">
    <string name="namespace" type="atString"/>
    <array name="dictionaries" type="atArray"><struct type="CDictionaryEdit"/></array>
  </structdef>
  <structdef type="CDictionaryDefs">
    <array name="excludedDictionaries" type="atArray"><string type="atString"/></array>
    <array name="editedDictionaries" type="atArray"><struct type="CDictionaryNamespace"/></array>
  </structdef>
</ParserSchema>
