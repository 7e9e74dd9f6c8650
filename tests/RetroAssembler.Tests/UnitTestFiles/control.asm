        * = $3000
DEBUG   = 1
        .if DEBUG == 1
        .byte $01
        .endif
        .if (DEBUG > 1) || (DEBUG < 0)
        .byte $02
        .endif
        .loop 3
        .byte $aa
        .endl
        .while * < $3006
        .byte $bb
        .endw
        .macro poke(address, value = $ff)
        lda #value
        sta address
        .endm
        poke($d020, 1)
        poke($d021)
        count()
        rts
        .function count()
        inx
        .endf
        .end
        .byte $99
